/*
 * Typed view of the sending start record, which OcrFileIterator yields for service 0, record type
 * 10. Sender sits in columns 9–16, sending number in 17–23 and customer id in 24–31.
 */
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrStartSendingRecord : OcrRecordWrapperBase, IOcrStartSendingRecord
    {
        public OcrStartSendingRecord(OcrRecord record) : base(record)
        {
        }

        /// <summary>
        /// Builds a new start record from an all-'0' line with format code NY and record type 10.
        /// The service columns keep their zero fill, which matches the service 0 branch of
        /// OcrFileIterator.
        /// </summary>
        public OcrStartSendingRecord() : base(new OcrRecord())
        {
            Record.FormatCode = "NY";
            Record.RecordType = 10;
        }

        public int Sender
        {
            get { return Record.GetInt32(9, 16); }
            set { Record.SetValue(9, 16, value); }
        }

        public int SendingNumber
        {
            get { return Record.GetInt32(17, 23); }
            set { Record.SetValue(17, 23, value); }
        }

        public int CustomerId
        {
            get { return Record.GetInt32(24, 31); }
            set { Record.SetValue(24, 31, value); }
        }
    }
}
