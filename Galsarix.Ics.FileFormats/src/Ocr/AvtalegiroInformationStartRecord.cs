/*
 * Reads and writes the job number and account number of an Avtalegiro information start record in
 * fixed columns 18–24 and 25–35; the setters write back into the wrapped record.
 */
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroInformationStartRecord : OcrRecordWrapperBase, IAvtalegiroInformationJobRecord
    {
        public AvtalegiroInformationStartRecord(OcrRecord record) : base(record)
        {
        }

        /// <summary>
        /// This record stores no agreement id: reading it gives 0 and setting it throws
        /// InvalidOperationException.
        /// </summary>
        public int AgreementId
        {
            get => 0;
            set => throw new System.InvalidOperationException();
        }

        public int JobNumber
        {
            get => Record.GetInt32(18, 24);
            set => Record.SetValue(18, 24, value);
        }

        public string AccountNumber
        {
            get => Record.GetValue(25, 35);
            set => Record.SetValue(25, 35, value);
        }
    }
}
