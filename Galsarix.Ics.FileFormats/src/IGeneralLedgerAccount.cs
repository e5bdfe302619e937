/*
 * Read-only account data; all six members, tax code included, are plain strings.
 */
namespace Galsarix.Ics.FileFormats
{
    public interface IGeneralLedgerAccount
    {
        string Id { get; }
        string Number { get; }
        string Name { get; }
        string TaxCode { get; }
        string TaxCodeName { get; }
        string Currency { get; }
    }
}
