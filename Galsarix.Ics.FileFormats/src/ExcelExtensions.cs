using System;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Reading and writing worksheet cells by column index.
    /// </summary>
    public static class ExcelExtensions
    {
        /// <summary>
        /// The cell's value as text; with a format mode, the text as Excel shows it (for example a
        /// zip code kept as a number with leading zeros). A missing column (null index) or an
        /// empty cell reads as an empty string, never null.
        /// </summary>
        public static string GetValue(this WorksheetCellCollection cells, int? index, TextFormatMode? mode = null)
        {
            if (index == null)
                return string.Empty;
            var cell = cells[index.Value];
            if (cell.Value == null)
                return string.Empty;
            return mode.HasValue ? cell.GetText(mode.Value) : cell.Value.ToString();
        }

        public static string GetValue(this WorksheetRow row, int index) => row.Cells.GetValue(index);

        public static void SetValue(this WorksheetCellCollection cells, int index, object value) => cells[index].Value = value;

        /// <summary>
        /// Null for a missing column or an empty cell. A number cell is taken as it is; a text
        /// cell is parsed with the format provider, or the current culture without one.
        /// </summary>
        public static decimal? GetDecimal(this WorksheetCellCollection cells, int? index, IFormatProvider formatProvider = null)
        {
            if (index == null)
                return null;
            switch (cells[index.Value].Value)
            {
                case null:
                    return null;
                case double d:
                    return (decimal)d;
                case bool b:
                    return b ? 1 : 0;
                case var value:
                    var text = value.ToString();
                    return text.IsNullOrWhiteSpace() ? (decimal?)null : decimal.Parse(text, NumberStyles.Number, formatProvider ?? CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// An empty cell reads as 0.
        /// </summary>
        public static decimal GetDecimal(this WorksheetCellCollection cells, int index) => cells.GetDecimal((int?)index) ?? 0;

        /// <summary>
        /// A number cell is an Excel date serial number; a text cell is parsed with the date format
        /// when one is given, else with the culture (the current one by default).
        /// </summary>
        public static DateTime GetDate(this WorksheetCellCollection cells, int index, CultureInfo culture = null, string dateFormat = null)
        {
            var value = cells[index].Value;
            switch (value)
            {
                case double d:
                    return DateTime.FromOADate(d);
                case DateTime date:
                    return date;
                default:
                    var text = value?.ToString().Trim();
                    return dateFormat.IsNullOrEmpty()
                        ? DateTime.Parse(text, culture ?? CultureInfo.CurrentCulture)
                        : DateTime.ParseExact(text, dateFormat, culture ?? CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Null for an empty cell; throws when the cell holds something that is not a date.
        /// </summary>
        public static DateTime? GetDateNullable(this WorksheetCellCollection cells, int index) =>
            cells.GetValue(index).IsNullOrWhiteSpace() ? (DateTime?)null : cells.GetDate(index);

        /// <summary>
        /// Null for a missing column, an empty cell or a value that cannot be read as a date.
        /// </summary>
        public static DateTime? TryGetDate(this WorksheetCellCollection cells, int? index, CultureInfo culture = null, string dateFormat = null)
        {
            if (index == null || cells.GetValue(index).IsNullOrWhiteSpace())
                return null;
            try
            {
                return cells.GetDate(index.Value, culture, dateFormat);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static WorksheetCellCollection GetCells(this WorksheetRowCollection rows, int index) => rows[index].Cells;

        public static Worksheet GetFirstVisibleWorkSheet(this Workbook workbook) =>
            workbook.Worksheets.First(w => w.DisplayOptions.Visibility == WorksheetVisibility.Visible);

        public static Worksheet GetVisibleWorkSheetByIndex(this Workbook workbook, int index) =>
            workbook.Worksheets.Where(w => w.DisplayOptions.Visibility == WorksheetVisibility.Visible).ElementAt(index);
    }
}
