/*
 * Closing record of a voucher: type 199 with one text field, which the writer fills with the
 * header's text.
 */
namespace Galsarix.Ics.FileFormats.Matrix
{
    public class MatrixVoucherFooterRecord : MatrixCsvRecord
    {
        private const int FieldCount = 2;
        public MatrixVoucherFooterRecord(int lineNumber) : base(lineNumber, MatrixRecordType.VoucherFooter, FieldCount)
        {
        }

        public string Text { get { return this[1]; } set { this[1] = value; } }
    }
}
