/*
 * Renders an SIE line as #, the label, a space and the subclass's content, ending in CRLF; for
 * example, #FLAGGA 0.
 */
namespace Galsarix.Ics.FileFormats.Sie
{
    public abstract class SieItem : SieElementBase
    {
        public abstract string Label { get; }
        public abstract string Content { get; }

        public override string ToString()
        {
            return $"#{Label} {Content}" + "\r\n";
        }
    }
}
