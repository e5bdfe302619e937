/*
 * Holds one generic OCR job as OcrFile builds it: the start record given to the constructor, the
 * stop record set later through JobEnd, and the records and transactions appended in file order.
 * The interface members return the same lists typed as plain sequences.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrJobInfo : IOcrJobInfo
    {
        public OcrJobInfo(IOcrStartJobRecord jobStart)
        {
            if (jobStart == null)
            {
                // JobStart is required because it supplies the job number that OcrFile uses as the
                // dictionary key.
                throw new ArgumentNullException();
            }

            JobStart = jobStart;

            Transactions = new List<IOcrTransaction>();
            Records = new List<IOcrRecord>();
        }

        public IOcrStartJobRecord JobStart { get; set; }

        public IOcrStopJobRecord JobEnd { get; set; }

        public List<IOcrTransaction> Transactions { get; private set; }

        public List<IOcrRecord> Records { get; private set; }

        IEnumerable<IOcrRecord> IOcrJobInfo.Records
        {
            get { return Records; }
        }

        IEnumerable<IOcrTransaction> IOcrJobInfo.Transactions
        {
            get { return Transactions; }
        }

        public void AddRecord(IOcrRecord record)
        {
            Records.Add(record);
        }

        public void AddTransaction(IOcrTransaction transaction)
        {
            Transactions.Add(transaction);
        }

        public override string ToString()
        {
            // JobStart has a public setter and may be null after construction; the plain label
            // covers that case.
            if (JobStart != null)
            {
                return "OCR Job " + JobStart.JobNumber + ", Agreement " + JobStart.AgreementId;
            }

            return "OCR Job";
        }
    }
}
