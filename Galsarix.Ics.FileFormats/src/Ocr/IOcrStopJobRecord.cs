namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// Counts cover the whole job: RecordCount includes opening and closing, AmountSum excludes
    /// them.
    /// </summary>
    public interface IOcrStopJobRecord : IOcrRecord, IFixedFieldLengthLine
    {
        /// <summary>
        /// Number of transactions on job.
        /// </summary>
        /// <remarks>
        /// In a given job, the same payer with the same transaction number can only appear once.
        /// Hence the number of transactions, it is also the same as number of amount_record1-records.
        /// </remarks>
        int TransactionCount { get; }

        /// <summary>
        /// Antall poster inkludert job opening og job closing poster.
        /// </summary>
        int RecordCount { get; }

        /// <summary>
        /// Sum amount-poster på jobben (excl. job opening- & job closing-posten).
        /// </summary>
        decimal AmountSum { get; }
    }
}
