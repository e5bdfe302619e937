namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Base of the EDIFACT readers. The separators are the standard ones (UNOA level) unless the
    /// file opens with a UNA service string advice, which names its own.
    /// </summary>
    public abstract class EdiFactFileReader
    {
        protected char ComponentSeparator { get; private set; } = ':';

        protected char DataElementSeparator { get; private set; } = '+';

        protected char DecimalMark { get; private set; } = '.';

        protected char ReleaseCharacter { get; private set; } = '?';

        protected char SegmentTerminator { get; private set; } = '\'';

        /// <summary>
        /// Takes the separators from a leading "UNA:+.? '", characters 4 to 9 in that order:
        /// component separator, data element separator, decimal mark, release character, a
        /// reserved space and the segment terminator. Without UNA the standard ones stay.
        /// </summary>
        protected void ReadDeclaration(string text)
        {
            var start = text.TrimStart().Replace("\r", "").Replace("\n", "");
            if (!start.StartsWith("UNA") || start.Length < 9)
                return;

            ComponentSeparator = start[3];
            DataElementSeparator = start[4];
            DecimalMark = start[5];
            ReleaseCharacter = start[6];
            SegmentTerminator = start[8];
        }
    }
}
