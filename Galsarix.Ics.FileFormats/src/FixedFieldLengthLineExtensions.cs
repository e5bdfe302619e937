using System.Globalization;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Reads fields of a fixed-width line by 1-based, inclusive positions: field 9 to 16 is the
    /// eight characters from the ninth.
    /// </summary>
    public static class FixedFieldLengthLineExtensions
    {
        /// <summary>
        /// The field's characters as they stand, spaces included.
        /// </summary>
        public static string GetValue(this IFixedFieldLengthLine line, int start, int end) =>
            line.Raw.Substring(start - 1, end - start + 1);

        public static string GetValue(this IFixedFieldLengthLine line, int position) => line.GetValue(position, position);

        /// <summary>
        /// The field without surrounding spaces.
        /// </summary>
        public static string GetString(this IFixedFieldLengthLine line, int start, int end) => line.GetValue(start, end).Trim();

        public static int GetInt32(this IFixedFieldLengthLine line, int start, int end) =>
            int.Parse(line.GetString(start, end), NumberStyles.Integer, CultureInfo.InvariantCulture);

        public static int GetInt32(this IFixedFieldLengthLine line, int position) => line.GetInt32(position, position);

        /// <summary>
        /// Null for a blank field.
        /// </summary>
        public static int? GetInt32Nullable(this IFixedFieldLengthLine line, int start, int end) =>
            string.IsNullOrWhiteSpace(line.GetValue(start, end)) ? (int?)null : line.GetInt32(start, end);

        public static long GetInt64(this IFixedFieldLengthLine line, int start, int end) =>
            long.Parse(line.GetString(start, end), NumberStyles.Integer, CultureInfo.InvariantCulture);

        public static decimal GetDecimal(this IFixedFieldLengthLine line, int start, int end) =>
            decimal.Parse(line.GetString(start, end), NumberStyles.Number, CultureInfo.InvariantCulture);
    }
}
