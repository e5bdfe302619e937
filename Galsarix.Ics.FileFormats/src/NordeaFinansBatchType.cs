/*
 * Unspecified is 0 and so the default for unset values.
 */
namespace Galsarix.Ics.FileFormats
{
    public enum NordeaFinansBatchType
    {
        Unspecified = 0,
        Invoices = 1,
        CreditNotes = 2
    }
}
