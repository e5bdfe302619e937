/*
 * Contact kinds, with Unknown as the default zero value.
 */
namespace Galsarix.Ics.Client.Api.Mamut
{
    public enum MamutContactType
    {
        Unknown,
        Organization,
        Individual
    }
}
