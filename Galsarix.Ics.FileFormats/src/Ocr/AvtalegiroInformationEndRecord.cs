/*
 * Reads the end record of an Avtalegiro information job, taking the transaction and record counts
 * from fixed columns 9–16 and 17–24 of the wrapped line.
 */
namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroInformationEndRecord : OcrRecordWrapperBase, IOcrStopAvtalegiroJobRecord
    {
        public AvtalegiroInformationEndRecord(OcrRecord record) : base(record)
        {
        }

        public int TransactionCount => FixedFieldLengthLineExtensions.GetInt32(Record, 9, 16);
        public int RecordCount => FixedFieldLengthLineExtensions.GetInt32(Record, 17, 24);

        /// <summary>
        /// The interface sum is fixed at 0; no amount is read from the record.
        /// </summary>
        decimal IOcrStopJobRecord.AmountSum => 0;
    }
}
