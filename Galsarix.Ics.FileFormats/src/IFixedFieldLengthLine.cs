/*
 * Exposes the unparsed text of a fixed-field-length line as Raw.
 */
namespace Galsarix.Ics.FileFormats
{
    public interface IFixedFieldLengthLine
    {
        string Raw { get; }
    }
}
