/*
 * Read-only view of a job-end record, with fields at fixed 1-based inclusive positions. The amount
 * field holds hundredths, so 00000000000012345 at 25–41 reads as 123.45.
 */
using Galsarix.Ics.FileFormats.Ocr.Internals;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrStopJobRecordWrapper : OcrRecordWrapperBase, IOcrStopJobRecord
    {
        public OcrStopJobRecordWrapper(OcrRecord record) : base(record)
        {
        }

        public int TransactionCount => Record.GetInt32(9, 16);

        public int RecordCount => Record.GetInt32(17, 24);

        public decimal AmountSum => Record.GetAmount(25, 41);
    }
}
