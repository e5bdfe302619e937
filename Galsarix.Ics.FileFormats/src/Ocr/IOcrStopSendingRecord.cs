using System;

namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// Closes a sending; its record count includes sending and job opening and closing records.
    /// </summary>
    public interface IOcrStopSendingRecord : IOcrRecord, IFixedFieldLengthLine
    {
        /// <summary>
        /// Number of jobs in probe.
        /// </summary>
        int TransactionCount { get; }

        /// <summary>
        /// Antall poster inkludert sending opening, job opening, job closing og sending closing poster.
        /// </summary>
        int RecordCount { get; }

        /// <summary>
        /// Sum of amount-poster on jobben (excl. job opening- & job closing-posten).
        /// </summary>
        decimal AmountSum { get; }

        /// <summary>
        /// Settlement date for the sending as a whole.
        /// </summary>
        DateTime SettleDate { get; }
    }
}
