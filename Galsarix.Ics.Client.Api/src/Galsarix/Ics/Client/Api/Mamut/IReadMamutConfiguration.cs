/*
 * Contract that supplies the configured data location as a string.
 */
namespace Galsarix.Ics.Client.Api.Mamut
{
    public interface IReadMamutConfiguration
    {
        string GetDataLocation();
    }
}
