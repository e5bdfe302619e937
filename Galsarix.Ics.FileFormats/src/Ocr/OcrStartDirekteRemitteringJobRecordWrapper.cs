/*
 * Exposes the direct-remittance job start fields with the same column ranges as the generic start
 * wrapper: agreement 9–17, job number 18–24 and account 25–35. It derives from the base wrapper
 * rather than the generic start wrapper, so it is not an OcrStartJobRecordWrapper.
 */
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrStartDirekteRemitteringJobRecordWrapper : OcrRecordWrapperBase, IOcrStartDirekteRemitteringJobRecord
    {
        public OcrStartDirekteRemitteringJobRecordWrapper(OcrRecord record) : base(record)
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
