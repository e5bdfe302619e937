/*
 * None is 0, the default; the other three members number 1 to 3.
 */
namespace Galsarix.Ics.FileFormats.AgressoGl07
{
    public enum AgressoGl07DimensionType
    {
        None = 0,
        ProjectCode = 1,
        DepartmentCode = 2,
        ProductCode = 3
    }
}
