/*
 * Holds one delimited text line as an ordered list of CsvColumn values that are read and edited by
 * zero-based index. A line is parsed from text, pre-filled with empty columns, or built from
 * strings. Its text form is cached in _stringValue and rebuilt through ColumnWriter only after a
 * constructor or Set has marked it dirty. Derived classes layer date and boolean accessors over
 * the string indexer, and CsvLineExtensions adds integer reading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [Serializable]
    public class CsvLine : IEnumerable<string>, IEnumerable<CsvColumn>
    {
        private readonly char _columnDelimiter;

        private readonly string _qualifier;

        /// <summary>
        /// Cached text of the line. For a parsed line this is the input exactly as given, so
        /// GetText returns it untouched until a column changes.
        /// </summary>
        private string _stringValue;
        private bool _isDirty;
        private readonly List<CsvColumn> _csv;

        protected virtual string DateFormat { get; set; } = "yyyy-MM-dd";

        public CsvLine(int number, string line, string regexColumnDelimiter = ";", char columnDelimiter = ';', string qualifier = "\"")
        {
            _columnDelimiter = columnDelimiter;
            _qualifier = qualifier;
            LineNumber = number;
            // A null line yields zero columns. The qualifier must be null or exactly one
            // character, because Single throws on an empty or longer string. Parsed columns are
            // trimmed and numbered by position.
            _csv = line == null
                ? new List<CsvColumn>()
                : line
                    .SplitCsv(regexColumnDelimiter, columnDelimiter, trim: true, qualifier: qualifier?.Single())
                    .Select((c, i) => new CsvColumn(i, c))
                    .ToList();
            _stringValue = line;
        }

        public CsvLine(int number, int capacity, char columnDelimiter = ';', string qualifier = null)
        {
            _columnDelimiter = columnDelimiter;
            _qualifier = qualifier;
            LineNumber = number;
            // Each slot holds an empty column rather than null, so the indexer can read any index
            // below capacity. A negative capacity fails in the List constructor and is rethrown
            // with the capacity in the message.
            try
            {
                _csv = new List<CsvColumn>(capacity);
                for (var i = 0; i < capacity; i++)
                {
                    _csv.Add(new CsvColumn(string.Empty));
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Failed to initialize list with capacity " + capacity, exception);
            }
            _isDirty = true;
        }

        public CsvLine(int number, IEnumerable<string> csv, char columnDelimiter = ';', string qualifier = null)
        {
            _columnDelimiter = columnDelimiter;
            _qualifier = qualifier;
            LineNumber = number;
            _csv = csv.Select(c => new CsvColumn(c)).ToList();
            _isDirty = true;
        }

        public string GetText()
        {
            // The text is rebuilt only after a change, then cached with the flag cleared, so
            // repeated calls do no extra work.
            if (!_isDirty)
                return _stringValue;

            var writer = new StringWriter();
            var columnWriter = new ColumnWriter(writer, _columnDelimiter, _qualifier);
            foreach (var column in _csv)
            {
                columnWriter.WriteColumn(column);
            }
            _stringValue = writer.ToString();
            _isDirty = false;
            return _stringValue;
        }

        public virtual string this[int index]
        {
            get
            {
                // Only the upper bound is checked here; a negative index fails inside List with
                // its own message. A null column reads as an empty string.
                if (index >= _csv.Count)
                    throw new ArgumentOutOfRangeException(nameof(index), "Line " + LineNumber + " has " + _csv.Count + " fields, index " + index + " is out of range");
                return _csv[index]?.Content ?? string.Empty;
            }

            set { Set(index, value); }
        }

        protected void Set(int index, string value, bool useQualifier = true)
        {
            // Set never grows the line, so call EnsureCapacity first to write past the current
            // end.
            if (index >= Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index), $"Index {index} was greater than or equal to length {Length}");
            }
            _csv[index] = new CsvColumn(value) { UseQualifier = useQualifier };
            _isDirty = true;
        }

        protected void EnsureCapacity(int length, bool useQualifier = true)
        {
            // Pads with empty columns until Length equals length. A shorter or equal length leaves
            // the line as it is.
            while (length > _csv.Count)
            {
                _csv.Add(new CsvColumn(string.Empty) { UseQualifier = useQualifier });   
            }
        }


        public int LineNumber { get; }

        public int Length => _csv.Count;

        public IEnumerator<string> GetEnumerator()
        {
 	        return _csv.Select(c=>c.Content).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator<CsvColumn> IEnumerable<CsvColumn>.GetEnumerator()
        {
            return _csv.GetEnumerator();
        }

        public override string ToString()
        {
            return GetText();
        }

        public string TryGet(int? index)
        {
            // Returns null instead of throwing when index is null or not below Length; for
            // example, Length 3 with index 3 gives null.
            return index == null ? null : Length <= index.Value ? null : this[index.Value];
        }

        protected virtual DateTime? GetDateNullable(int index)
        {
            var str = TryGet(index);
            // Null, empty and all-zero text such as "00000000" count as no date. Anything else is
            // parsed exactly against DateFormat in the invariant culture.
            if (str?.TrimStart('0').IsNullOrEmpty() ?? true)
                return null;
            return str.ParseDateExactNullable(DateFormat, CultureInfo.InvariantCulture);
        }

        protected virtual DateTime GetDate(int index)
        {
            var dateNullable = GetDateNullable(index);
            if (dateNullable == null)
                throw new Exception($"There was no date in column index {index}");
            return dateNullable.Value;
        }

        protected virtual void SetDate(int index, DateTime? value)
        {
            // A null value writes a null column, which the indexer later reads back as an empty
            // string.
            this[index] = value?.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        protected virtual bool GetBool(int index)
        {
            return this[index].ToBoolean();
        }

        protected virtual void SetBool(int index, bool value)
        {
            this[index] = value.ToInt32().ToString(CultureInfo.InvariantCulture);
        }

        [Obsolete("Use index instead of column number to avoid confusion")]
        protected void SetStringByColumnNumber(int column, string value)
        {
            // Column numbers are one-based, so column 1 is index 0.
            this[column-1] = value;
        }

        [Obsolete("Use index instead of column number to avoid confusion")]
        protected void SetStringByColumnNumber(int column, string value, int maxLength)
        {
            this[column - 1] = value.MaxLength(maxLength);
        }

        [Obsolete("Use index instead of column number")]
        protected string GetByColumnNumber(int column)
        {
            return this[column - 1];
        }
    }

    public static class CsvLineExtensions
    {
        public static int GetInt32(this CsvLine csv, int index)
        {
            return csv[index].ToInt32();
        }
    }
}
