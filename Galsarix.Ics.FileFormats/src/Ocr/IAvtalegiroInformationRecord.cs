namespace Galsarix.Ics.FileFormats.Ocr
{
    // 35-36 -
    // Character numbers
    // 35-36:
    // “10” (for other format codes length of the record = 80)
    /// <summary>
    /// Avtalegiro Information record (code number “10”).
    /// </summary>
    public interface IAvtalegiroInformationRecord : IOcrRecord, IFixedFieldLengthLine, IOcrTransactionStartRecord
    {
        /// <summary>
        /// Position 37. Code number 1 - 2.
        /// </summary>
        AvtalegiroRegistrationType RegistrationType { get; }

        /// <summary>
        /// Agreement reference carried in the information record.
        /// </summary>
        string Kid { get; }

        bool WrittenNotice { get; }
    }
}
