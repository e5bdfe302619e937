/*
 * Defines debtor keys as interpolated constants under "Debtor.RecMan.", for example
 * "Debtor.RecMan.InvoiceSendMethod".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class RecManDebtorCustomProperty
{
    public const string InvoiceNotes = $"Debtor.{nameof(SourceSystems.RecMan)}.{nameof(InvoiceNotes)}";
    public const string Notes = $"Debtor.{nameof(SourceSystems.RecMan)}.{nameof(Notes)}";
    public const string Description = $"Debtor.{nameof(SourceSystems.RecMan)}.{nameof(Description)}";
    public const string InvoiceSendMethod = $"Debtor.{nameof(SourceSystems.RecMan)}.{nameof(InvoiceSendMethod)}";
}
