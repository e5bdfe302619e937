namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// Optional second amount record; follows amount record 1 of the same transaction.
    /// </summary>
    public interface IOcrAmount2Record : IOcrAmountRecord, IOcrRecord, IFixedFieldLengthLine
    {
        int TransactionNumber { get; }

        /// <summary>
        /// Optional. Not used for KID.
        /// </summary>
        long FormNumber { get; }

        /// <summary>
        /// Optional.
        /// </summary>
        int? Reference { get; }

        /// <summary>
        /// Optional.
        /// </summary>
        System.DateTime? PostingDate { get; }

        /// <summary>
        /// Optional.
        /// </summary>
        string DebetAccount { get; }
    }
}
