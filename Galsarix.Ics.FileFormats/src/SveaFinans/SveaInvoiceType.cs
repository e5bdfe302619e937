/*
 * Letter codes for invoice kinds, held in mutable static fields rather than constants, so they
 * can't serve as switch case labels.
 */
namespace Galsarix.Ics.FileFormats.SveaFinans
{
    public static class SveaInvoiceType
    {
        public static char Invoice = 'D';
        public static char CreditNote= 'K';
        public static char InterestNote = 'R';
    }
}
