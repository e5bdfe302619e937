namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// Job opening record; it must precede every transaction of the job.
    /// </summary>
    public interface IOcrStartJobRecord : IOcrRecord, IFixedFieldLengthLine
    {
        /// <summary>
        /// Avtale-id.
        /// Assigned by the bank.
        /// </summary>
        int AgreementId { get; set; }

        /// <summary>
        /// Job number.
        /// Assigned by the entity with same avtale-id.
        /// </summary>
        int JobNumber { get; set; }

        /// <summary>
        /// Account number paying the invoice for bankgiro collection
        /// (on the form: 11 digits and ignore bank code 1234 56; 78 910).
        /// Validate using F1.
        ///
        /// Twelve digits is also valid.
        /// </summary>
        string AccountNumber { get; set; }
    }
}
