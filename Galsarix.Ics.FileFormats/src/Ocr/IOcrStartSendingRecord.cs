namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// Opens a sending, which wraps one or more jobs.
    /// </summary>
    public interface IOcrStartSendingRecord : IOcrRecord, IFixedFieldLengthLine
    {
        /// <summary>
        /// Sender id.
        /// </summary>
        int Sender { get; set; }

        /// <summary>
        /// Sending sender id.
        /// FormNr.
        /// </summary>
        int SendingNumber { get; set; }

        /// <summary>
        /// Customer identifier written in the sending start record.
        /// </summary>
        int CustomerId { get; set; }
    }
}
