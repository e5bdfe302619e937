/*
 * Wraps a value with a flag that WriteValues reads to force quoting even for text without spaces;
 * its text is just the wrapped value's text.
 */
namespace Galsarix.Ics.FileFormats.Sie
{
    public class SieField<T>
    {
        public SieField(T value, bool useQuotes = false)
        {
            Value = value;
            UseQuotes = useQuotes;
        }

        public T Value { get; set; }
        public bool UseQuotes { get; set; }

        public override string ToString()
        {
            // A null value gives null, which WriteValues writes as "".
            return Value?.ToString();
        }
    }
}
