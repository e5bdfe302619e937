// Stand-in for Infragistics.Documents.Excel (not served): only the types and members that
// Galsarix.Ics.FileFormats calls, reading and writing .xls/.xlsx through NPOI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Infragistics.Documents.Excel
{
    public enum WorkbookFormat { Excel97To2003, Excel2007, Excel2007MacroEnabled }

    public enum ExcelDefaultableBoolean { Default, True, False }

    public enum HorizontalCellAlignment { Default, Left, Center, Right }

    public enum VerticalCellAlignment { Default, Top, Center, Bottom }

    public enum CellBorderLineStyle { Default, None, Thin, Medium, Thick, Dotted, Double }

    public enum TextFormatMode { AsDisplayed }

    public enum WorksheetVisibility { Visible, Hidden, StrongHidden }

    /// <summary>An Excel workbook held in memory; loaded from or saved to a stream.</summary>
    public class Workbook
    {
        internal readonly IWorkbook Npoi;
        private readonly Dictionary<ISheet, Worksheet> _sheets = new Dictionary<ISheet, Worksheet>();

        public Workbook() : this(WorkbookFormat.Excel97To2003)
        {
        }

        public Workbook(WorkbookFormat format) : this(
            format == WorkbookFormat.Excel97To2003 ? new HSSFWorkbook()
            : format == WorkbookFormat.Excel2007MacroEnabled ? new XSSFWorkbook(XSSFWorkbookType.XLSM)
            : (IWorkbook)new XSSFWorkbook())
        {
        }

        private Workbook(IWorkbook npoi)
        {
            Npoi = npoi;
            Worksheets = new WorksheetCollection(this);
            Styles = new WorkbookStyleCollection();
        }

        public WorksheetCollection Worksheets { get; }

        public WorkbookStyleCollection Styles { get; }

        /// <summary>Reads an .xls or .xlsx workbook.</summary>
        public static Workbook Load(Stream stream) => new Workbook(WorkbookFactory.Create(stream));

        /// <summary>Writes the workbook in its format; the stream is left open.</summary>
        public void Save(Stream stream)
        {
            var normalHeight = Styles.NormalStyle.StyleFormat.Font.Height;
            if (normalHeight > 0)
                Npoi.GetFontAt(0).FontHeight = normalHeight;
            var styles = new Dictionary<string, ICellStyle>();
            foreach (var sheet in _sheets.Values)
                sheet.ApplyFormats(styles);
            Npoi.Write(stream, true);
        }

        internal Worksheet Wrap(ISheet sheet)
        {
            if (!_sheets.TryGetValue(sheet, out var worksheet))
                _sheets[sheet] = worksheet = new Worksheet(this, sheet);
            return worksheet;
        }

        /// <summary>A cell style for the format, shared between cells with equal formats.</summary>
        internal ICellStyle GetStyle(WorksheetCellFormat format, bool date, Dictionary<string, ICellStyle> styles)
        {
            var formatString = format.FormatString ?? (date ? "yyyy-mm-dd" : null);
            var key = format.Key + "|" + formatString;
            if (styles.TryGetValue(key, out var style))
                return style;
            style = Npoi.CreateCellStyle();
            if (format.Font.Bold != ExcelDefaultableBoolean.Default || format.Font.Height > 0)
            {
                var font = Npoi.CreateFont();
                var normal = Npoi.GetFontAt(0);
                font.FontName = normal.FontName;
                font.FontHeight = format.Font.Height > 0 ? format.Font.Height : normal.FontHeight;
                font.IsBold = format.Font.Bold == ExcelDefaultableBoolean.True;
                style.SetFont(font);
            }
            if (format.Alignment != HorizontalCellAlignment.Default)
                style.Alignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), format.Alignment.ToString());
            if (format.VerticalAlignment != VerticalCellAlignment.Default)
                style.VerticalAlignment = (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), format.VerticalAlignment.ToString());
            style.WrapText = format.WrapText == ExcelDefaultableBoolean.True;
            style.BorderTop = ToNpoi(format.TopBorderStyle);
            style.BorderBottom = ToNpoi(format.BottomBorderStyle);
            var x = style as XSSFCellStyle;
            if (format.TopBorderColorInfo != null)
            {
                if (x != null) x.SetTopBorderColor(Rgb(format.TopBorderColorInfo.Color));
                else style.TopBorderColor = ColorIndex(format.TopBorderColorInfo.Color);
            }
            if (format.BottomBorderColorInfo != null)
            {
                if (x != null) x.SetBottomBorderColor(Rgb(format.BottomBorderColorInfo.Color));
                else style.BottomBorderColor = ColorIndex(format.BottomBorderColorInfo.Color);
            }
            if (format.Fill != null)
            {
                style.FillPattern = FillPattern.SolidForeground;
                if (x != null) x.SetFillForegroundColor(Rgb(format.Fill.Color));
                else style.FillForegroundColor = ColorIndex(format.Fill.Color);
            }
            if (formatString != null)
                style.DataFormat = Npoi.CreateDataFormat().GetFormat(formatString);
            return styles[key] = style;
        }

        private static BorderStyle ToNpoi(CellBorderLineStyle style)
        {
            switch (style)
            {
                case CellBorderLineStyle.Thin: return BorderStyle.Thin;
                case CellBorderLineStyle.Medium: return BorderStyle.Medium;
                case CellBorderLineStyle.Thick: return BorderStyle.Thick;
                case CellBorderLineStyle.Dotted: return BorderStyle.Dotted;
                case CellBorderLineStyle.Double: return BorderStyle.Double;
                default: return BorderStyle.None;
            }
        }

        private static XSSFColor Rgb(Color color) => new XSSFColor(new[] { color.R, color.G, color.B });

        private short ColorIndex(Color color) =>
            ((HSSFWorkbook)Npoi).GetCustomPalette().FindSimilarColor(color.R, color.G, color.B)?.Indexed ?? IndexedColors.Black.Index;
    }

    public class WorkbookStyleCollection
    {
        public WorkbookStyle NormalStyle { get; } = new WorkbookStyle();
    }

    public class WorkbookStyle
    {
        public IWorksheetCellFormat StyleFormat { get; } = new WorksheetCellFormat();
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly Workbook _workbook;

        internal WorksheetCollection(Workbook workbook) => _workbook = workbook;

        public int Count => _workbook.Npoi.NumberOfSheets;

        public Worksheet this[int index] => _workbook.Wrap(_workbook.Npoi.GetSheetAt(index));

        public Worksheet Add(string name) => _workbook.Wrap(_workbook.Npoi.CreateSheet(name));

        public IEnumerator<Worksheet> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        internal readonly Workbook Workbook;
        internal readonly ISheet Sheet;
        private readonly Dictionary<int, WorksheetRow> _rows = new Dictionary<int, WorksheetRow>();

        internal Worksheet(Workbook workbook, ISheet sheet)
        {
            Workbook = workbook;
            Sheet = sheet;
            Rows = new WorksheetRowCollection(this);
            Columns = new WorksheetColumnCollection(this);
            PrintOptions = new PrintOptions(sheet);
            DisplayOptions = new DisplayOptions(workbook.Npoi, sheet);
        }

        public WorksheetRowCollection Rows { get; }

        public WorksheetColumnCollection Columns { get; }

        public PrintOptions PrintOptions { get; }

        public DisplayOptions DisplayOptions { get; }

        /// <summary>In twips (1/20 point).</summary>
        public int DefaultRowHeight
        {
            get => Sheet.DefaultRowHeight;
            set => Sheet.DefaultRowHeight = (short)value;
        }

        /// <summary>In 1/256 of the width of a character.</summary>
        public int DefaultColumnWidth
        {
            get => (int)(Sheet.DefaultColumnWidth * 256);
            set => Sheet.DefaultColumnWidth = value / 256.0;
        }

        internal WorksheetRow Row(int index)
        {
            if (!_rows.TryGetValue(index, out var row))
                _rows[index] = row = new WorksheetRow(this, index);
            return row;
        }

        internal void ApplyFormats(Dictionary<string, ICellStyle> styles)
        {
            foreach (var column in Columns.Formatted)
                Sheet.SetDefaultColumnStyle(column.Key, Workbook.GetStyle(column.Value, false, styles));
            foreach (var row in _rows.Values)
                row.ApplyFormats(styles, Columns.Formatted);
        }
    }

    /// <summary>The rows of a worksheet; enumerated from the first to the last used row.</summary>
    public class WorksheetRowCollection : IEnumerable<WorksheetRow>
    {
        private readonly Worksheet _worksheet;

        internal WorksheetRowCollection(Worksheet worksheet) => _worksheet = worksheet;

        public WorksheetRow this[int index] => _worksheet.Row(index);

        public IEnumerator<WorksheetRow> GetEnumerator()
        {
            var last = _worksheet.Sheet.PhysicalNumberOfRows == 0 ? -1 : _worksheet.Sheet.LastRowNum;
            for (var i = 0; i <= last; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WorksheetRow
    {
        internal readonly Worksheet Worksheet;
        internal readonly int Index;
        private readonly Dictionary<int, WorksheetCell> _cells = new Dictionary<int, WorksheetCell>();
        private WorksheetCellFormat _format;

        internal WorksheetRow(Worksheet worksheet, int index)
        {
            Worksheet = worksheet;
            Index = index;
            Cells = new WorksheetCellCollection(this);
        }

        internal IRow Npoi => Worksheet.Sheet.GetRow(Index);

        internal IRow NpoiOrNew => Npoi ?? Worksheet.Sheet.CreateRow(Index);

        public WorksheetCellCollection Cells { get; }

        public IWorksheetCellFormat CellFormat => _format ?? (_format = new WorksheetCellFormat());

        /// <summary>In twips (1/20 point).</summary>
        public int Height
        {
            get => Npoi?.Height ?? Worksheet.Sheet.DefaultRowHeight;
            set => NpoiOrNew.Height = (short)value;
        }

        internal WorksheetCell Cell(int index)
        {
            if (!_cells.TryGetValue(index, out var cell))
                _cells[index] = cell = new WorksheetCell(this, index);
            return cell;
        }

        internal void ApplyFormats(Dictionary<string, ICellStyle> styles, IReadOnlyDictionary<int, WorksheetCellFormat> columns)
        {
            if (_format != null)
            {
                NpoiOrNew.RowStyle = Worksheet.Workbook.GetStyle(_format, false, styles);
                foreach (var cell in Npoi.Cells.Where(c => !_cells.ContainsKey(c.ColumnIndex)))
                    cell.CellStyle = NpoiOrNew.RowStyle;
            }
            foreach (var cell in _cells.Values)
            {
                columns.TryGetValue(cell.ColumnIndex, out var column);
                var format = WorksheetCellFormat.Merge(cell.Format, _format, column);
                if (format != null || cell.IsDate)
                    cell.Npoi.CellStyle = Worksheet.Workbook.GetStyle(format ?? new WorksheetCellFormat(), cell.IsDate, styles);
            }
        }
    }

    /// <summary>The cells of a row; enumerated are the cells that hold a value or a format.</summary>
    public class WorksheetCellCollection : ICollection<WorksheetCell>
    {
        private readonly WorksheetRow _row;

        internal WorksheetCellCollection(WorksheetRow row) => _row = row;

        public WorksheetCell this[int index] => _row.Cell(index);

        public int Count => _row.Npoi?.Cells.Count ?? 0;

        public bool IsReadOnly => true;

        public bool Contains(WorksheetCell item) => this.Any(c => c == item);

        public void CopyTo(WorksheetCell[] array, int arrayIndex)
        {
            foreach (var cell in this)
                array[arrayIndex++] = cell;
        }

        void ICollection<WorksheetCell>.Add(WorksheetCell item) => throw new NotSupportedException();

        bool ICollection<WorksheetCell>.Remove(WorksheetCell item) => throw new NotSupportedException();

        void ICollection<WorksheetCell>.Clear() => throw new NotSupportedException();

        public IEnumerator<WorksheetCell> GetEnumerator()
        {
            var columns = (_row.Npoi?.Cells.Select(c => c.ColumnIndex) ?? Enumerable.Empty<int>()).ToList();
            return columns.OrderBy(c => c).Select(c => this[c]).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WorksheetCell
    {
        private readonly WorksheetRow _row;
        internal WorksheetCellFormat Format;
        internal bool IsDate;

        internal WorksheetCell(WorksheetRow row, int columnIndex)
        {
            _row = row;
            ColumnIndex = columnIndex;
        }

        public int ColumnIndex { get; }

        internal ICell Npoi
        {
            get
            {
                var row = _row.NpoiOrNew;
                return row.GetCell(ColumnIndex) ?? row.CreateCell(ColumnIndex);
            }
        }

        public IWorksheetCellFormat CellFormat
        {
            get
            {
                if (Format == null)
                {
                    Format = new WorksheetCellFormat();
                    _ = Npoi;
                }
                return Format;
            }
        }

        /// <summary>
        /// The cell's value: a string, a double (dates too, as their serial number), a bool, or null
        /// for an empty cell. A formula gives its cached result.
        /// </summary>
        public object Value
        {
            get
            {
                var cell = _row.Npoi?.GetCell(ColumnIndex);
                if (cell == null)
                    return null;
                var type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
                switch (type)
                {
                    case CellType.String: return cell.StringCellValue;
                    case CellType.Numeric: return cell.NumericCellValue;
                    case CellType.Boolean: return cell.BooleanCellValue;
                    default: return null;
                }
            }
            set
            {
                var cell = Npoi;
                IsDate = false;
                switch (value)
                {
                    case null:
                        cell.SetBlank();
                        break;
                    case string s:
                        cell.SetCellValue(s);
                        break;
                    case bool b:
                        cell.SetCellValue(b);
                        break;
                    case DateTime d:
                        cell.SetCellValue(d);
                        IsDate = true;
                        break;
                    case byte _: case sbyte _: case short _: case ushort _: case int _: case uint _:
                    case long _: case ulong _: case float _: case double _: case decimal _:
                        cell.SetCellValue(Convert.ToDouble(value));
                        break;
                    default:
                        cell.SetCellValue(value.ToString());
                        break;
                }
            }
        }

        /// <summary>The cell's text as Excel shows it through its number format.</summary>
        public string GetText(TextFormatMode mode)
        {
            var cell = _row.Npoi?.GetCell(ColumnIndex);
            return cell == null ? string.Empty : new DataFormatter().FormatCellValue(cell);
        }
    }

    public class WorksheetColumnCollection
    {
        private readonly Worksheet _worksheet;
        private readonly Dictionary<int, WorksheetColumn> _columns = new Dictionary<int, WorksheetColumn>();

        internal WorksheetColumnCollection(Worksheet worksheet) => _worksheet = worksheet;

        public WorksheetColumn this[int index]
        {
            get
            {
                if (!_columns.TryGetValue(index, out var column))
                    _columns[index] = column = new WorksheetColumn(_worksheet.Sheet, index);
                return column;
            }
        }

        internal IReadOnlyDictionary<int, WorksheetCellFormat> Formatted =>
            _columns.Values.Where(c => c.Format != null).ToDictionary(c => c.Index, c => c.Format);
    }

    public class WorksheetColumn
    {
        private readonly ISheet _sheet;
        internal readonly int Index;
        internal WorksheetCellFormat Format;

        internal WorksheetColumn(ISheet sheet, int index)
        {
            _sheet = sheet;
            Index = index;
        }

        /// <summary>In 1/256 of the width of a character.</summary>
        public int Width
        {
            get => (int)_sheet.GetColumnWidth(Index);
            set => _sheet.SetColumnWidth(Index, value);
        }

        public IWorksheetCellFormat CellFormat => Format ?? (Format = new WorksheetCellFormat());
    }

    public class PrintOptions
    {
        private readonly ISheet _sheet;
        private RepeatTitleRange _rowsToRepeatAtTop;

        internal PrintOptions(ISheet sheet) => _sheet = sheet;

        /// <summary>Margins are in inches.</summary>
        public double LeftMargin { get => _sheet.GetMargin(MarginType.LeftMargin); set => _sheet.SetMargin(MarginType.LeftMargin, value); }
        public double RightMargin { get => _sheet.GetMargin(MarginType.RightMargin); set => _sheet.SetMargin(MarginType.RightMargin, value); }
        public double TopMargin { get => _sheet.GetMargin(MarginType.TopMargin); set => _sheet.SetMargin(MarginType.TopMargin, value); }
        public double BottomMargin { get => _sheet.GetMargin(MarginType.BottomMargin); set => _sheet.SetMargin(MarginType.BottomMargin, value); }
        public double HeaderMargin { get => _sheet.GetMargin(MarginType.HeaderMargin); set => _sheet.SetMargin(MarginType.HeaderMargin, value); }
        public double FooterMargin { get => _sheet.GetMargin(MarginType.FooterMargin); set => _sheet.SetMargin(MarginType.FooterMargin, value); }

        public RepeatTitleRange RowsToRepeatAtTop
        {
            get => _rowsToRepeatAtTop;
            set
            {
                _rowsToRepeatAtTop = value;
                _sheet.RepeatingRows = value == null ? null : new CellRangeAddress(value.StartIndex, value.EndIndex, -1, -1);
            }
        }
    }

    public class RepeatTitleRange
    {
        public RepeatTitleRange(int startIndex, int endIndex)
        {
            StartIndex = startIndex;
            EndIndex = endIndex;
        }

        public int StartIndex { get; }

        public int EndIndex { get; }
    }

    public class DisplayOptions
    {
        private readonly IWorkbook _workbook;
        private readonly ISheet _sheet;

        internal DisplayOptions(IWorkbook workbook, ISheet sheet)
        {
            _workbook = workbook;
            _sheet = sheet;
        }

        public WorksheetVisibility Visibility
        {
            get
            {
                var index = _workbook.GetSheetIndex(_sheet);
                return _workbook.IsSheetVeryHidden(index) ? WorksheetVisibility.StrongHidden
                    : _workbook.IsSheetHidden(index) ? WorksheetVisibility.Hidden
                    : WorksheetVisibility.Visible;
            }
        }
    }

    public interface IWorkbookFont
    {
        ExcelDefaultableBoolean Bold { get; set; }

        /// <summary>In twips (1/20 point); -1 when not set.</summary>
        int Height { get; set; }
    }

    public interface IWorksheetCellFormat
    {
        IWorkbookFont Font { get; }
        HorizontalCellAlignment Alignment { get; set; }
        VerticalCellAlignment VerticalAlignment { get; set; }
        ExcelDefaultableBoolean WrapText { get; set; }
        CellBorderLineStyle TopBorderStyle { get; set; }
        CellBorderLineStyle BottomBorderStyle { get; set; }
        WorkbookColorInfo TopBorderColorInfo { get; set; }
        WorkbookColorInfo BottomBorderColorInfo { get; set; }
        CellFill Fill { get; set; }
        string FormatString { get; set; }
    }

    internal class WorkbookFont : IWorkbookFont
    {
        public ExcelDefaultableBoolean Bold { get; set; }
        public int Height { get; set; } = -1;
    }

    internal class WorksheetCellFormat : IWorksheetCellFormat
    {
        public IWorkbookFont Font { get; } = new WorkbookFont();
        public HorizontalCellAlignment Alignment { get; set; }
        public VerticalCellAlignment VerticalAlignment { get; set; }
        public ExcelDefaultableBoolean WrapText { get; set; }
        public CellBorderLineStyle TopBorderStyle { get; set; }
        public CellBorderLineStyle BottomBorderStyle { get; set; }
        public WorkbookColorInfo TopBorderColorInfo { get; set; }
        public WorkbookColorInfo BottomBorderColorInfo { get; set; }
        public CellFill Fill { get; set; }
        public string FormatString { get; set; }

        internal string Key => string.Join("|", Font.Bold, Font.Height, Alignment, VerticalAlignment, WrapText, TopBorderStyle,
            BottomBorderStyle, TopBorderColorInfo?.Color.ToArgb(), BottomBorderColorInfo?.Color.ToArgb(), Fill?.Color.ToArgb());

        /// <summary>The cell's own settings over the row's over the column's; null when none is set.</summary>
        internal static WorksheetCellFormat Merge(params WorksheetCellFormat[] formats)
        {
            var set = formats.Where(f => f != null).ToList();
            if (set.Count == 0)
                return null;
            T First<T>(Func<WorksheetCellFormat, T> get) => set.Select(get).FirstOrDefault(v => !Equals(v, default(T)));
            var merged = new WorksheetCellFormat
            {
                Alignment = First(f => f.Alignment),
                VerticalAlignment = First(f => f.VerticalAlignment),
                WrapText = First(f => f.WrapText),
                TopBorderStyle = First(f => f.TopBorderStyle),
                BottomBorderStyle = First(f => f.BottomBorderStyle),
                TopBorderColorInfo = First(f => f.TopBorderColorInfo),
                BottomBorderColorInfo = First(f => f.BottomBorderColorInfo),
                Fill = First(f => f.Fill),
                FormatString = First(f => f.FormatString),
            };
            merged.Font.Bold = First(f => f.Font.Bold);
            merged.Font.Height = set.Select(f => f.Font.Height).FirstOrDefault(h => h > 0) is var h && h > 0 ? h : -1;
            return merged;
        }
    }

    public class WorkbookColorInfo
    {
        public WorkbookColorInfo(Color color) => Color = color;

        public Color Color { get; }

        public static implicit operator WorkbookColorInfo(Color color) => new WorkbookColorInfo(color);
    }

    public class CellFill
    {
        private CellFill(Color color) => Color = color;

        internal Color Color { get; }

        public static CellFill CreateSolidFill(Color color) => new CellFill(color);
    }
}

namespace Infragistics.Documents.Excel.CalcEngine
{
    public static class ExcelCalcValue
    {
        /// <summary>Turns an Excel date serial number into a date, by the workbook's date system.</summary>
        public static DateTime? ExcelDateToDateTime(Workbook workbook, double excelDate) =>
            DateUtil.IsValidExcelDate(excelDate)
                ? DateUtil.GetJavaDate(excelDate, workbook.Npoi is XSSFWorkbook x ? x.IsDate1904() : ((HSSFWorkbook)workbook.Npoi).IsDate1904())
                : (DateTime?)null;
    }
}
