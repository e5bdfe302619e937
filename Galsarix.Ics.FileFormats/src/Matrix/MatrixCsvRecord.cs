/*
 * Base for the semicolon-separated Matrix export records: each has a fixed field count and its
 * numeric record type in field 0.
 */
using System;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Matrix
{
    public abstract class MatrixCsvRecord : CsvLine
    {
        private const string MatrixDateFormat = "dd.MM.yyyy";

        protected MatrixCsvRecord(int lineNumber, int recordType, int fieldCount) : base(lineNumber, fieldCount, ';')
        {
            RecordType = recordType;
        }
        public int RecordType { get { return this[0].ToInt32(); } protected set { this[0] = value.ToString(CultureInfo.InvariantCulture); } }

        protected void Set(int index, decimal value)
        {
            // Amounts are written with two decimals and a period, so 1234.5 becomes "1234.50".
            Set(index, value.ToString("0.00", CultureInfo.InvariantCulture), true);
        }

        protected void SetDate(int index, DateTime value)
        {
            // Dates are written and read as dd.MM.yyyy, which keeps SetDate and GetDate symmetric.
            this[index] = value.ToString(MatrixDateFormat);
        }
        protected override DateTime GetDate(int index)
        {
            return this[index].ParseDateExact(MatrixDateFormat);
        }
    }
}
