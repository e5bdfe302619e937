using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats.Datev
{
    internal class DatevHeaderRecord : DatevRecord
    {
        private static readonly int _lineNumber = 1;
        private static readonly int _fieldCount = 31;

        public DatevHeaderRecord() : base(_lineNumber, _fieldCount)
        {
            DatevFormatLabel = "EXTF";
            VersionNumber = "510";
            // The creation time comes from the local clock at construction. CreatedOn has no
            // public setter, so it cannot be changed later.
            CreatedOn = DateTime.Now;
        }

        private static readonly string CreatedOnDateFormat = "yyyyMMddHHmmssfff";

        public string DatevFormatLabel
        {
            get { return this[0]; }
            private set { this[0] = value; }
        }

        public string VersionNumber
        {
            get { return this[1]; }
            private set { this[1] = value; }
        }

        public DatevDataCategory DataCategory
        {
            get { return (DatevDataCategory)this[2].ToInt32(); }
            // Setting the category also writes FormatName and FormatVersion from the category's
            // extension methods. Those two have private setters, so callers fill columns 3 and 4
            // through this property.
            set
            {
                this[2] = ((int)value).ToString(CultureInfo.InvariantCulture);
                FormatName = value.GetFormatName();
                FormatVersion = value.GetCurrentFormatVersion();
            }
        }

        public string FormatName
        {
            get { return this[3]; }
            private set { this[3] = value; }
        }

        public int FormatVersion
        {
            get { return this[4].ToInt32(); }
            private set { Set(4, value); }
        }

        public DateTime CreatedOn
        {
            // The format runs down to milliseconds, 17 characters. The getter trims first, so
            // padding around the stored text does not break the exact parse.
            get { return this[5].Trim().ParseDateExact(CreatedOnDateFormat); }
            private set { Set(5, value.ToString(CreatedOnDateFormat)); }
        }

        /// <summary>
        /// Nothing in this class writes column 6 or column 9, so these getters only return what
        /// CsvLine holds there.
        /// </summary>
        public string Imported
        {
            get { return this[6]; }
        }

        public string Origin
        {
            get { return this[7]; }
            set { this[7] = value.IfNoLongerThan(2); }
        }

        public string ExportedBy
        {
            get { return this[8]; }
            set { this[8] = value.MaxLength(25); }
        }

        public string ImportedBy
        {
            get { return this[9]; }
        }

        public int ConsultantNumber
        {
            get { return this[10].ToInt32(); }
            set
            {
                // Bounds are inclusive: 1001 and 9999999 are accepted, while 1000 throws and
                // leaves the column unchanged.
                if (value < 1001 || value > 9999999)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value + " is not an allowed value for ConsultantNumber (Berater). The valid values are 1001-9999999");
                }
                
                Set(10, value);
            }
        }

        public int ClientNumber
        {
            get { return this[11].ToInt32(); }
            set
            {
                // Inclusive range 1–99999; 0 throws before anything is written.
                if (value < 1 || value > 99999)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value + " is not an allowed value for ClientNumber (Mandant). The valid values are 1-99999");
                }

                Set(11, value);
            }
        }

        public DateTime FiscalYearStartDate
        {
            get { return this[12].ParseDateExact(DateFormat); }
            // Written through the DateTime overload of Set, so it uses the yyyyMMdd default
            // DateFormat that the getter parses back.
            set { Set(12, value); }
        }

        public int LengthOfLedgerAccountNumbers
        {
            get { return this[13].ToInt32(); }
            set
            {
                // Accepts 4 to 8 inclusive; 3 or 9 throws before the column is written.
                if (value < 4 || value > 8) throw new ArgumentOutOfRangeException(nameof(value), "Ledger account numbers must be between 4 and 8 digits long");
                Set(13, value);
            }
        }

        public DateTime EntryBatchDateFrom
        {
            get { return GetDate(14); }
            set { Set(14, value); }
        }

        public DateTime EntryBatchDateTo
        {
            get { return GetDate(15); }
            set { Set(15, value); }
        }

        public string EntryBatchLabel
        {
            get { return this[16]; }
            set { this[16] = value; }
        }

        public string EntryBatchInitials
        {
            get { return this[17]; }
            set { this[17] = value.IfNoLongerThan(2); }
        }


        public DatevEntryBatchType EntryBatchRecordType
        {
            get { return (DatevEntryBatchType)this[18].ToInt32(); }
            set { this[18] = ((int) value).ToString(CultureInfo.InvariantCulture); }
        }

        public DatevEntryBatchAccountingReason EntryBatchAccountingReason
        {
            get { return (DatevEntryBatchAccountingReason)this[19].ToInt32(); }
            set { this[19] = ((int) value).ToString(CultureInfo.InvariantCulture); }
        }

        public bool EntryBachLocking
        {
            get
            {
                // When ToBooleanNullable yields null, locking reads as true.
                return this[20].ToBooleanNullable() ?? true;
            }
            set
            {
                this[20] = value.ToInt32().ToString(CultureInfo.InvariantCulture);
            }
        }

        public string EntryBatchDefaultCurrencyCode
        {
            get { return this[21]; }
            set { this[21] = value.IfNoLongerThan(3); }
        }
    }

    internal abstract class DatevRecord : CsvLine
    {
        /// <summary>
        /// Applies to every DATEV record: columns split on semicolons, and text is quoted with
        /// double quotes.
        /// </summary>
        private const char ColumnDelimiter = ';';
        private const string Qualifier = "\"";

        /// <summary>
        /// Decimals are read and written with de-DE conventions, so the decimal separator is a
        /// comma.
        /// </summary>
        protected static readonly System.Globalization.CultureInfo German = new CultureInfo("de-DE");
        public static readonly Encoding Encoding = Encoding.GetEncoding(1252);

        /// <summary>
        /// Day-first alternative, selected by the optional flag on GetDate and on the DateTime Set
        /// overloads. The default DateFormat is year-first.
        /// </summary>
        protected const string DateFormatWithDateFirst = "ddMMyyyy";

        protected override string DateFormat { get; set; } = "yyyyMMdd";

        public DatevRecord(int number, int fieldCount) : base(number, fieldCount, ColumnDelimiter, Qualifier)
        {
        }

        public DatevRecord(int number, IEnumerable<string> csv, string qualifier) : base(number, csv, ColumnDelimiter, qualifier)
        {
        }

        public DateTime GetDate(int index, bool dateFormatWithDateFirst = false)
        {
            return this[index].ParseDateExact(dateFormatWithDateFirst ? DateFormatWithDateFirst : DateFormat);
        }
        
        public DateTime? GetDateNullable(int index, bool dateFormatWithDateFirst = false)
        {
            // An empty column becomes null instead of a parse failure. Anything else must match
            // the chosen format exactly.
            return this[index].IsNullOrEmpty()
                ? (DateTime?)null
                : this.GetDate(index, dateFormatWithDateFirst);
        }

        public decimal GetDecimal(int index)
        {
            // Uses the same de-DE culture that Set(decimal) writes with.
            return this[index].ToDecimal(German);
        }

        public decimal? GetDecimalNullable(int index)
        {
            return this[index].IsNullOrEmpty()
                ? (decimal?)null
                : this.GetDecimal(index);
        }

        public new void Set(int index, int value, bool useQualifier = false)
        {
            // Invariant culture keeps integers as plain digits whatever the thread culture is.
            Set(index, value.ToString(CultureInfo.InvariantCulture), useQualifier);
        }

        public void Set(int index, int? value, bool useQualifier = false)
        {
            if (value != null)
            {
                Set(index, (int)value, useQualifier);
            }
            else
            {
                // A bare Set(index, null, ...) here would be ambiguous between this class's int?
                // and DateTime? overloads. Calling through base selects CsvLine's string overload.
                base.Set(index, null, useQualifier);
            }
        }

        public void Set(int index, DateTime value, bool dateFormatWithDateFirst = false)
        {
            Set(index, value.ToString(dateFormatWithDateFirst ? DateFormatWithDateFirst : DateFormat));
        }

        public void Set(int index, DateTime? value, bool dateFormatWithDateFirst = false)
        {
            if (value != null)
            {
                Set(index, (DateTime)value, dateFormatWithDateFirst);
            }
            else
            {
                // Calling through base selects the string overload; Set(index, null) here would be
                // ambiguous among this class's nullable overloads.
                base.Set(index, null);
            }
        }

        public void Set(int index, decimal value)
        {
            // Always two decimals, with a comma separator and no grouping: 1234.5 is written as
            // 1234,50.
            Set(index, value.ToString("0.00", German));
        }

        public void Set(int index, decimal? value)
        {
            if (value != null)
            {
                Set(index, (decimal)value);
            }
            else
            {
                // Goes through base for the same reason as the other nullable overloads: a bare
                // null would match several of this class's overloads.
                base.Set(index, null);
            }
        }
    }
}
