using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using ExcelDataReader;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// The current row's value in the column as text; null for a missing column (null index)
        /// or an empty cell. Numbers and dates give their text in the current culture.
        /// </summary>
        public static string GetString(this IExcelDataReader reader, int? column) =>
            column == null ? null : reader.GetValue(column.Value)?.ToString();

        /// <summary>
        /// Null for a missing column or an empty cell; a text cell is parsed in the current culture.
        /// </summary>
        public static decimal? GetDecimal(this IExcelDataReader reader, int? column)
        {
            var value = column == null ? null : reader.GetValue(column.Value);
            if (value is double d)
                return (decimal)d;
            var text = value?.ToString();
            return string.IsNullOrWhiteSpace(text) ? (decimal?)null : decimal.Parse(text, NumberStyles.Number, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Null for a missing column or an empty cell; a number is true when not zero, a text is
        /// read as a yes or no word.
        /// </summary>
        public static bool? GetBoolean(this IExcelDataReader reader, int? column)
        {
            var value = column == null ? null : reader.GetValue(column.Value);
            switch (value)
            {
                case bool b:
                    return b;
                case double d:
                    return d != 0;
                default:
                    return value?.ToString().ToBooleanNullable();
            }
        }

        /// <summary>
        /// Every column of the current row with its index and text.
        /// </summary>
        public static IEnumerable<(int index, string text)> GetCells(this IExcelDataReader reader) =>
            Enumerable.Range(0, reader.FieldCount).Select(i => (i, reader.GetString((int?)i))).ToList();
    }
}
