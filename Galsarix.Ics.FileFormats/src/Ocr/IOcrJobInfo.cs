using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Ocr
{
    // Used when constructing an OCR file.
    public interface IOcrJobInfo
    {
        /*
         * From Avtalegret BBS TFR2.4
         *
         * general remarks on record structure
         * the structure of the file is heirarchical, giving a natural nesting of the records in relation to their place
         * a given record can/must be followed by one or more lower level records:
         *
            • “job opening record” (opens a job → record code number “70”)
                • “transaction opening record” (opens a transaction)
                    • “amount record 1” (first one for each transaction)
                    • “amount record 2” (optional nr 1) for att (each transaction)
                    • comments (optional nr 1) for each transaction (only direct debit)
                    • additional amounts tel (2) for each transaction (not for direct debit)
            • “job closing record” (closes a job →record code number 89)
         */

        IOcrStartJobRecord JobStart { get; }

        /// <summary>
        /// Settable so the closing record can be attached after records are added.
        /// </summary>
        IOcrStopJobRecord JobEnd { get; set; }

        /// <summary>
        /// Till bör vara flush upp till en JobEnd.
        /// </summary>
        IEnumerable<IOcrRecord> Records { get; }

        /// <summary>
        /// Transactions sit between the job start and job end records in the file.
        /// </summary>
        IEnumerable<IOcrTransaction> Transactions { get; }

        /// <summary>
        /// Records are nested: job start, then per transaction amount record 1, optional amount
        /// record 2 and extras, then job end.
        /// </summary>
        void AddRecord(IOcrRecord record);

        void AddTransaction(IOcrTransaction transaction);
    }
}
