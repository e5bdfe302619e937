/*
 * Reads and writes the sending stop record through fixed 1-based inclusive positions in the
 * wrapped record's raw text. Setters zero-pad to the field width and throw when a value needs more
 * digits than the field holds.
 */
using Galsarix.Ics.FileFormats.Ocr.Internals;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrStopSendingRecord : OcrRecordWrapperBase, IOcrStopSendingRecord
    {
        public OcrStopSendingRecord(OcrRecord record) : base(record)
        {
        }

        /// <summary>
        /// A new record starts with format code NY and record type 89, which are the values the
        /// validator expects on a stop record.
        /// </summary>
        public OcrStopSendingRecord() : base(new OcrRecord())
        {
            Record.FormatCode = "NY";
            Record.RecordType = 89;
        }

        public int TransactionCount
        {
            get => Record.GetInt32(9, 16);
            set => Record.SetValue(9, 16, value);
        }

        public int RecordCount
        {
            get => Record.GetInt32(17, 24);
            set => Record.SetValue(17, 24, value);
        }

        public decimal AmountSum
        {
            get => Record.GetAmount(25, 41);
            // Stored as hundredths, so 123.45 writes 00000000000012345 over positions 25–41.
            set => Record.SetAmount(25, 41, value);
        }

        public System.DateTime SettleDate
        {
            get => Record.GetDate(42, 47);
            set => Record.SetValue(42, 47, value);
        }
    }
}
