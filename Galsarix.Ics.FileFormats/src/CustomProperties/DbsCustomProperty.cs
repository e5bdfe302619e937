/*
 * Holds a single key written as the literal "DBS.ClaimNumber" rather than built with nameof.
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class DbsCustomProperty
{
    public const string ClaimNumber = "DBS.ClaimNumber";
}
