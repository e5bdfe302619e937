/*
 * Typed view of a generic OCR job start record, whose setters write the agreement, job number and
 * account into the shared record. OcrFile keys each parsed job by the JobNumber read here, and the
 * Autogiro start wrapper inherits this layout.
 */
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrStartJobRecordWrapper : OcrRecordWrapperBase, IOcrStartJobRecord
    {
        public OcrStartJobRecordWrapper(OcrRecord record) : base(record)
        {
        }

        public int AgreementId
        {
            get { return Record.GetInt32(9, 17); }
            set { Record.SetValue(9, 17, value); }
        }

        public int JobNumber
        {
            get { return Record.GetInt32(18, 24); }
            set { Record.SetValue(18, 24, value); }
        }
        public string AccountNumber
        {
            get { return Record.GetString(25, 35); }
            set { Record.SetValue(25, 35, value); }
        }
    }
}
