/*
 * Maps a country code to another string through a single Get method.
 */
namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public interface IVismaBusinessCountryCodeResolver
    {
        string Get(string countryCode);
    }
}
