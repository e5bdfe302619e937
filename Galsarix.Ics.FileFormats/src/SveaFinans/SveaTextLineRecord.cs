/*
 * Text line of an invoice, built on SveaInvoiceLineRecord with line type Text. Its Text spans 59
 * to 127, past the point where a product line's text stops at 98.
 */
namespace Galsarix.Ics.FileFormats.SveaFinans
{
    public class SveaTextLineRecord : SveaInvoiceLineRecord
    {
        public SveaTextLineRecord(int creditorNumber)
            : base(creditorNumber, SveaInvoiceLineType.Text)
        { }

        public string Text
        {
            get => GetField(59, 127);
            set => SetField(59, 127, value);
        }
    }
}
