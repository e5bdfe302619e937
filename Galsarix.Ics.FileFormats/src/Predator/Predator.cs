/*
 * Exposes one shared static code page 1252 text encoding.
 */
using System.Text;

namespace Galsarix.Ics.FileFormats.Predator
{
    public class Predator
    {
        public static readonly Encoding Encoding = Encoding.GetEncoding(1252);
    }
}
