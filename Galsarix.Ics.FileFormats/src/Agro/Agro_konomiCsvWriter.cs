using System;
using System.Globalization;
using System.IO;

namespace Galsarix.Ics.FileFormats.Agro
{
    /// <summary>
    /// The column writer of the Agro Økonomi import: semicolon separated, dates as dd.MM.yyyy and
    /// amounts with two decimals and a decimal point.
    /// </summary>
    public class AgroØkonomiCsvWriter
    {
        private readonly ColumnWriter _writer;

        public AgroØkonomiCsvWriter(TextWriter writer)
        {
            _writer = new ColumnWriter(writer);
        }

        public void WriteColumn(object value = null, bool? useQualifier = null)
        {
            switch (value)
            {
                case DateTime date:
                    value = date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                    break;
                case decimal amount:
                    value = amount.ToString("0.00", CultureInfo.InvariantCulture);
                    break;
            }

            _writer.WriteColumn(value, useQualifier);
        }

        public void WriteLine() => _writer.WriteLine();
    }
}
