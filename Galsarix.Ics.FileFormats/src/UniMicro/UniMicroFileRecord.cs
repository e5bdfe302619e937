/*
 * Base for UniMicro CSV records that reads and writes cells using this format's conventions. The
 * record type is stored in column 0. Decimals are written as invariant text with two decimals, but
 * they can be read with either a comma or a dot as the decimal mark. Dates use a day.month.year
 * pattern under Norwegian culture. One constructor parses an existing line with a separator the
 * caller chooses and double-quote quoting; the other builds an empty comma-separated record and
 * stamps its type.
 */
using System;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Galsarix.Ics.FileFormats.UniMicro
{
    public abstract class UniMicroFileRecord : CsvLine
    {
        /// <summary>
        /// Norwegian culture, used to read comma-decimal amounts and to parse and format dates.
        /// </summary>
        private readonly CultureInfo _norwegian = new CultureInfo("nb-NO");

        /// <summary>
        /// Parsing constructor: the separator is passed both as text and as a char, and double
        /// quotes enclose fields.
        /// </summary>
        protected UniMicroFileRecord(int number, string line, char separator) : base(number, line, separator.ToString(),
            separator, "\"")
        {
        }

        /// <summary>
        /// Building constructor for output records: comma separator, no quote character, and the
        /// record type written into column 0 straight away.
        /// </summary>
        protected UniMicroFileRecord(int number, int capacity, UniMicroAccountingFileRecordType recordType) : base(
            number, capacity, ',', null)
        {
            RecordType = recordType;
        }

        public UniMicroAccountingFileRecordType RecordType
        {
            // Column 0 holds the type as its integer code, so any text that Convert.ToInt32
            // rejects makes this getter throw.
            get => (UniMicroAccountingFileRecordType) Convert.ToInt32(this[0]);
            private set => this[0] = ((int) value).ToString();
        }

        protected new void Set(int index, long? value)
        {
            // The nullable overloads write an empty cell for null and otherwise defer to the
            // non-nullable overload.
            if (null == value)
            {
                this[index] = null;
                return;
            }

            Set(index, (long) value);
        }

        protected new void Set(int index, long value)
        {
            this[index] = value.ToString();
        }

        /// <summary>
        /// Throws when GetDecimalNullable yields no value and names the column 1-based, so index 2
        /// is reported as column number 3.
        /// </summary>
        protected new decimal GetDecimal(int index)
        {
            decimal? value = this.GetDecimalNullable(index);

            if (!value.HasValue)
            {
                throw new Exception($"There was no amount in column number {index + 1}");
            }

            return value.GetValueOrDefault();
        }

        /// <summary>
        /// Picks the culture by the value's shape. A value longer than three characters, with no
        /// dot and a comma third from the end, such as "1234,50", is read as Norwegian (1234.50).
        /// Anything else, such as "1234.50", is read invariantly.
        /// </summary>
        protected new decimal? GetDecimalNullable(int index)
        {
            string value = this[index];
            if (value != null && value.Length > 3 && !value.Contains(".") &&
                 value.Substring(value.Length - 3, 1) == ",")
             {
                 return value.ToDecimalNullable(_norwegian);
             }
             else
             {
                 return value.ToDecimalNullable(CultureInfo.InvariantCulture);
             }
        }

        protected new void Set(int index, decimal value)
        {
            // Always two decimals with a dot, so 12.5 becomes "12.50" whatever the current
            // culture.
            this[index] = value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        protected new void Set(int index, decimal? value)
        {
            if (null == value)
            {
                this[index] = null;
                return;
            }

            Set(index, (decimal) value);
        }

        protected override DateTime GetDate(int index)
        {
            try
            {
                var val = this[index];
                // Restores a dropped leading zero on ddMMyy dates, so "10524" becomes "010524".
                // This never fires for this class's own dd.MM.yyyy format.
                if (val?.Length == 5 && val.IsNumber() && this.DateFormat == "ddMMyy")
                {
                    val = "0" + val;
                }                
                return val.ParseDateExact(DateFormat, _norwegian);
            }
            catch (Exception e)
            {
                // Any parse failure is rethrown with the line number and the whole record text,
                // and the original error is kept as the inner exception.
                throw new Exception("Failed to get date on line " + LineNumber + Environment.NewLine + ToString(), e);
            }
        }

        protected void Set(int index, DateTime value)
        {
            // Written in DateFormat with Norwegian culture, so GetDate can read it back.
            this[index] = value.ToString(DateFormat, _norwegian);
        }

        protected override string DateFormat => "dd.MM.yyyy";

        protected void Set(int index, DateTime? value)
        {
            if (null == value)
            {
                this[index] = null;
                return;
            }

            Set(index, (DateTime) value);
        }
    }
}
