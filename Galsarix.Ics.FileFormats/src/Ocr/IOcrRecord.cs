namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// Base for all fixed-width records; format code, service, type and record type identify the
    /// line.
    /// </summary>
    public interface IOcrRecord : IFixedFieldLengthLine
    {
        string FormatCode { get; }

        int Service { get; }

        /// <summary>
        /// Type number is primarily used for identifying mandatory type of file (taktnr!)
        /// </summary>
        int TypeNumber { get; }

        /// <summary>
        /// Record type distinguishes openings, closings and amount records within a file.
        /// </summary>
        int RecordType { get; }
    }
}
