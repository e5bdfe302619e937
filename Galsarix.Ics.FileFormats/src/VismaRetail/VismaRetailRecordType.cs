/*
 * Record kinds numbered 0 to 3: two header kinds, a line and a footer.
 */
namespace Galsarix.Ics.FileFormats.VismaRetail
{
    public enum VismaRetailRecordType
    {
        InvoiceHeader1 = 0,
        InvoiceHeader2 = 1,
        InvoiceLine = 2,
        InvoiceFooter = 3
    }
}
