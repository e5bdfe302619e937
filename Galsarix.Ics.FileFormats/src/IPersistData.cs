/*
 * Exposes one parameterless PersistData call with no input or result.
 */
namespace Galsarix.Ics.FileFormats
{
    public interface IPersistData
    {
        void PersistData();
    }
}
