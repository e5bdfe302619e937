/*
 * Base for typed record views. It keeps the wrapped OcrRecord in a protected field that subclasses
 * use for their own column reads and writes, and it forwards the header properties read-only.
 * Writes made through subclasses change that shared record, so Raw and ToString reflect the
 * current text.
 */
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public abstract class OcrRecordWrapperBase : IOcrRecord
    {
        protected OcrRecord Record;

        protected OcrRecordWrapperBase(OcrRecord record)
        {
            Record = record;
        }

        public string Raw
        {
            get { return Record.Raw; }
        }
        
        public string FormatCode
        {
            get { return Record.FormatCode; }
        }

        public int Service
        {
            get { return Record.Service; }
        }

        public int TypeNumber
        {
            get { return Record.TypeNumber; }
        }

        public int RecordType
        {
            get { return Record.RecordType; }
        }

        public override string ToString()
        {
            return Record.Raw;
        }
    }
}
