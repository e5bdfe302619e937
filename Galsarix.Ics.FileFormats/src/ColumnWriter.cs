using System;
using System.Globalization;
using System.IO;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Writes delimited text one column at a time. A column is wrapped in the qualifier when asked,
    /// or, when not told either way, when its text holds the delimiter, the qualifier or a line
    /// break; a qualifier inside a wrapped column is doubled. Without a qualifier nothing is
    /// wrapped.
    /// </summary>
    public class ColumnWriter
    {
        private readonly TextWriter _writer;
        private readonly char _delimiter;
        private readonly string _qualifier;
        private bool _lineStarted;

        public ColumnWriter(TextWriter writer, char delimiter = ';', string qualifier = "\"")
        {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
            _delimiter = delimiter;
            _qualifier = qualifier;
        }

        /// <summary>
        /// Writes the value as the next column of the current line; a CsvColumn brings its own
        /// choice of qualifier. Other values than text are written in the invariant culture.
        /// </summary>
        public void WriteColumn(object value = null, bool? useQualifier = null)
        {
            if (value is CsvColumn column)
            {
                useQualifier = useQualifier ?? column.UseQualifier;
                value = column.Content;
            }

            var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            if (_lineStarted)
                _writer.Write(_delimiter);
            _lineStarted = true;

            var qualify = !string.IsNullOrEmpty(_qualifier) && (useQualifier ?? (text.IndexOf(_delimiter) >= 0 || text.Contains(_qualifier) || text.IndexOfAny(new[] { '\r', '\n' }) >= 0));
            _writer.Write(qualify ? _qualifier + text.Replace(_qualifier, _qualifier + _qualifier) + _qualifier : text);
        }

        /// <summary>
        /// Writes the values as the columns of one whole line.
        /// </summary>
        public void WriteRow(params string[] values)
        {
            foreach (var value in values)
                WriteColumn(value);
            WriteLine();
        }

        /// <summary>
        /// Ends the current line; a text is written as it is before the line ends.
        /// </summary>
        public void WriteLine(string text = null)
        {
            if (text != null)
                _writer.Write(text);
            _writer.WriteLine();
            _lineStarted = false;
        }
    }
}
