/*
 * Whether the profile field is mapped, either not at all or from DepartmentCode.
 */
namespace Galsarix.Ics.FileFormats.Predator
{
    public enum PredatorProfileFieldMapping
    {
        None = 0,

        DepartmentCode = 1
    }
}
