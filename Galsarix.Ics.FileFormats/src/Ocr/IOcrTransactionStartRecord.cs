namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// The record that opens a transaction; a job's transactions are counted by these.
    /// </summary>
    public interface IOcrTransactionStartRecord : IOcrRecord, IFixedFieldLengthLine
    {
    }
}
