/*
 * Wraps an OcrRecord to read or write the two-digit transaction type at positions 5–6 of a direct
 * remittance transaction.
 */
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class DirekteRemitteringTransactionRecordWrapper : OcrRecordWrapperBase
    {
        public DirekteRemitteringTransactionRecordWrapper(OcrRecord record) : base(record)
        {
        }

        public int TransactionType
        {
            get { return Record.GetInt32(5, 6); }
            set { Record.SetValue(5, 6, value); }
        }
    }
}
