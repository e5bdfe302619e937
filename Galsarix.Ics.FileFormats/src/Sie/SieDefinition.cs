using System.Text;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Shared format constants used when writing SIE records.
    /// </summary>
    public static class SieDefinition
    {
        /// <summary>
        /// Format for writing dates as string, yyyyMMdd
        /// </summary>
        public const string DateFormat = "yyyyMMdd";
        public const string DecimalFormat = "0.00";

        /// <summary>
        /// Records are separated by CRLF, whatever platform the writer runs on.
        /// </summary>
        public const string NewLine = "\r\n";

        /// <summary>
        /// SIE files use the PC8 character set, which matches the #FORMAT PC8 header. On .NET Core
        /// this code page needs a registered encoding provider.
        /// </summary>
        public static Encoding Encoding = Encoding.GetEncoding(437); // PC-8, Codepage 437, DOS Latin US

        public static System.Globalization.CultureInfo Culture = System.Globalization.CultureInfo.InvariantCulture;
    }
}
