/*
 * Maps one semicolon-separated GL02b import record onto 61 fixed column positions, one typed
 * property per column, on top of the CsvLine base that holds the raw column strings. Each getter
 * reads its column text and parses it: integers are trimmed, dates must match yyyyMMdd exactly,
 * and decimals accept a comma as the decimal point. Each setter formats or length-checks the value
 * before storing it. Indexes 0 to 60 follow the same order as the header row in
 * XledgerGL02bFileWriter, which fills these properties in an object initializer and then writes
 * each line.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.Xledger
{
    public class XledgerGL02bCsvLine : CsvLine
    {
        /// <summary>
        /// Parses an existing text line. Unlike the other two constructors, this one leaves the EOL
        /// column as it was read from the text.
        /// </summary>
        public XledgerGL02bCsvLine(int number, string line, string regexColumnDelimiter = ";", char columnDelimiter = ';', string qualifier = null) : base(number, line, regexColumnDelimiter, columnDelimiter, qualifier)
        {
        }

        /// <summary>
        /// Starts an empty record with 61 columns, indexes 0 to 60, so the last accessor, Eol at
        /// index 60, has a slot.
        /// </summary>
        public XledgerGL02bCsvLine(int number, char columnDelimiter = ';', string qualifier = null) : base(number, 61, columnDelimiter, qualifier)
        {
            // Every line requires a non empty EOL to be accepted by Xledger
            Eol = "x";
        }

        /// <summary>
        /// Builds the record from a ready list of column values, then overwrites index 60 with the
        /// same non-empty marker as the empty-line constructor, whatever the list held there.
        /// </summary>
        public XledgerGL02bCsvLine(int number, IEnumerable<string> csv, char columnDelimiter = ';', string qualifier = null) : base(number, csv, columnDelimiter, qualifier)
        {
            Eol = "x";
        }

        /// <summary>
        /// All three date columns (7, 22 and 25) read and write through this one pattern: a
        /// four-digit year, then a two-digit month and day, with no separators. The third of March
        /// is therefore stored as the year followed by 0305.
        /// </summary>
        protected override string DateFormat { get; set; } = "yyyyMMdd";
        /// <summary>
        /// Text columns pass through either MaxLength or IfNoLongerThan before storage. The helper
        /// and limit chosen for a column decide what happens to over-long input, so keep each
        /// column's pairing when editing.
        /// </summary>
        public string ImpSystem { get => this[0]; set => this[0] = value.MaxLength(25); }
        public string ImpSystemRef { get => this[1]; set => this[1] = value.MaxLength(25); }
        /// <summary>
        /// A null value clears the column. The getter trims before parsing, so " 42 " reads as 42.
        /// </summary>
        public long? EntityCode { get => this[2]?.Trim().ToInt64Nullable(); set => this[2] = value?.ToInvariantCultureString("0"); }

        [Required]
        public string VoucherType { get => this[3]; set => this[3] = value.IfNoLongerThan(255, true); }

        [Required]
        public long VoucherNoImp { get => this[4].Trim().ToInt64(); set => this[4] = value.ToInvariantCultureString("0"); }
        /// <summary>
        /// Kept as accessors for indexes 5 and 6, but the writer never assigns them. Format 0000
        /// pads a year of 5 to "0005", and 00 pads period 3 to "03".
        /// </summary>
        [Obsolete("Not used")]
        public long FiscalYearImp { get => this[5].Trim().ToInt64(); set => this[5] = value.ToInvariantCultureString("0000"); }
        [Obsolete("Not used")]
        public long PeriodNoImp { get => this[6].Trim().ToInt64(); set => this[6] = value.ToInvariantCultureString("00"); }

        /// <summary>
        /// Parsed with the exact DateFormat, so text with separators or a two-digit year does not
        /// match.
        /// </summary>
        [Required]
        public DateTime VoucherDateImp { get => this[7].Trim().ParseDateExact(DateFormat); set => this[7] = value.ToInvariantCultureString(DateFormat); }

        [Required]
        public string Account { get => this[8]; set => this[8] = value.IfNoLongerThan(25, true); }
        public string AccountLedger { get => this[9]; set => this[9] = value.IfNoLongerThan(25, true); }
        public string Posting1 { get => this[10]; set => this[10] = value.IfNoLongerThan(25, true); }
        public string Posting2 { get => this[11]; set => this[11] = value.IfNoLongerThan(25, true); }
        public string XGL { get => this[12]; set => this[12] = value.IfNoLongerThan(25, true); }
        public string OurRefImp { get => this[13]; set => this[13] = value.MaxLength(255);  }
        public long PeriodStartImp { get => this[14].Trim().ToInt64(); set => this[14] = value.ToInvariantCultureString("0"); }
        public long NoOfPeriods { get => this[15].Trim().ToInt64(); set => this[15] = value.ToInvariantCultureString("0"); }
        public string PayMethodImp { get => this[16]; set => this[16] = value.MaxLength(255);  }
        public long? PayCodeInt { get => this[17]?.Trim().ToInt64Nullable(); set => this[17] = value?.ToInvariantCultureString("0"); }
        public string PayDocCodeImp { get => this[18]; set => this[18] = value.MaxLength(25); }
        public string PayDocText { get => this[19]; set => this[19] = value.MaxLength(50); }
        public string SubledgerNo { get => this[20]; set => this[20] = value.IfNoLongerThan(25, true); }
        public string SubledgerName { get => this[21]; set => this[21] = value.MaxLength(255); }
        public DateTime? InvoiceDate { get => this[22].Trim().ParseDateExact(DateFormat); set => this[22] = value.ToInvariantCultureString(DateFormat); }
        public string InvoiceNo { get => this[23]; set => this[23] = value.IfNoLongerThan(50, true); }
        public string XIdentifierKid { get => this[24]; set => this[24] = value.IfNoLongerThan(50, true); }
        public DateTime? DueDateImp { get => this[25].Trim().ParseDateExact(DateFormat); set => this[25] = value.ToInvariantCultureString(DateFormat); }
        public string SubledgerBankAccount { get => this[26]; set => this[26] = value.IfNoLongerThan(50, true); }
        public string PaymentTerms { get => this[27]; set => this[27] = value.IfNoLongerThan(25, true); }
        public string Text { get => this[28]; set => this[28] = value.MaxLength(255); }
        public string TaxRule { get => this[29]; set => this[29] = value.MaxLength(25); }
        /// <summary>
        /// The only exact-length check in the record: three-letter codes pass, and any other length
        /// is left to IfLengthEquals.
        /// </summary>
        public string Currency { get => this[30]; set => this[30] = value.IfLengthEquals(3, true); }
        /// <summary>
        /// Reading swaps a comma for a point before invariant parsing, so "12,50" and "12.50" both
        /// give 12.50. Writing with format 0000.00 pads the integer part to four digits, so 12.5 is
        /// stored as "0012.50" and -7 as "-0007.00".
        /// </summary>
        public decimal? CurrAmount { get => this[31]?.Trim().Replace(",", ".").ToDecimalNullable(CultureInfo.InvariantCulture); set => this[31] = value.ToInvariantCultureString("0000.00"); }
        public decimal? Amount { get => this[32]?.Trim().Replace(",", ".").ToDecimalNullable(CultureInfo.InvariantCulture); set => this[32] = value.ToInvariantCultureString("0000.00"); }
        /// <summary>
        /// The extra amount columns use format 0.00 instead, so 12.5 becomes "12.50" with no
        /// padding.
        /// </summary>
        public decimal? Amount3Imp { get => this[33]?.Trim().Replace(",", ".").ToDecimalNullable(CultureInfo.InvariantCulture); set => this[33] = value.ToInvariantCultureString("0.00"); }
        public decimal? Amount4Imp { get => this[34]?.Trim().Replace(",", ".").ToDecimalNullable(CultureInfo.InvariantCulture); set => this[34] = value.ToInvariantCultureString("0.00"); }
        public decimal? Amount5Imp { get => this[35]?.Trim().Replace(",", ".").ToDecimalNullable(CultureInfo.InvariantCulture); set => this[35] = value.ToInvariantCultureString("0.00"); }
        /// <summary>
        /// Null clears the column; true or false goes through the base class SetBool.
        /// </summary>
        public bool? UpdateLedger { get => this[36]?.ToBoolean(); set { if (value == null) this[36] = null; else SetBool(36, value.Value); } }
        public string SubledgerGroup { get => this[37]; set => this[37] = value.IfNoLongerThan(25, true); }
        public string CompanyNo { get => this[38]; set => this[38] = value.IfNoLongerThan(25, true); }
        public string StreetAddress1 { get => this[39]; set => this[39] = value.MaxLength(255); }
        public string StreetAddress2 { get => this[40]; set => this[40] = value.MaxLength(255); }
        public string ZipCode { get => this[41]; set => this[41] = value.MaxLength(25); }
        public string Place { get => this[42]; set => this[42] = value.MaxLength(255); }
        public string State { get => this[43]; set => this[43] = value.MaxLength(50); }
        public string Country { get => this[44]; set => this[44] = value.MaxLength(25); }
        public string BillingStreetAddress1 { get => this[45]; set => this[45] = value.MaxLength(255); }
        public string BillingStreetAddress2 { get => this[46]; set => this[46] = value.MaxLength(255); }
        public string BillingZipCode { get => this[47]; set => this[47] = value.MaxLength(25); }
        public string BillingPlace { get => this[48]; set => this[48] = value.MaxLength(255); }
        public string BillingState { get => this[49]; set => this[49] = value.MaxLength(25); }
        public string BillingCountry { get => this[50]; set => this[50] = value.MaxLength(25); }
        public string Phone { get => this[51]; set => this[51] = value.IfNoLongerThan(50); }
        public string Email { get => this[52]; set => this[52] = value.IfNoLongerThan(50); }
        public string YourRef { get => this[53]; set => this[53] = value.MaxLength(255); }
        /// <summary>
        /// Has no length check. The value is written in its invariant string form and read back as
        /// an invariant Int32.
        /// </summary>
        public int? ArchiveNo { get => this[54]?.ToInt32InvariantCulture(); set => this[54] = value?.ToInvariantCultureString(); }
        /// <summary>
        /// Writes the integer from ToInt32 on the flag directly, not through SetBool as
        /// UpdateLedger does. Null clears the column.
        /// </summary>
        public bool? Workflow { get => this[55]?.ToBoolean(); set => this[55] = value?.ToInt32().ToString(CultureInfo.InvariantCulture); }
        public string Posting3 { get => this[56]; set => this[56] = value.MaxLength(255); }
        public string Posting4 { get => this[57]; set => this[57] = value.MaxLength(255); }
        public string Posting5 { get => this[58]; set => this[58] = value.MaxLength(255); }
        /// <summary>
        /// Index 59 keeps an accessor even though nothing sets it.
        /// </summary>
        [Obsolete("Not in use")]
        public string Dummy5 { get => this[59]; set => this[59] = value.MaxLength(255); }
        /// <summary>
        /// Last column, index 60. Both building constructors put a non-empty marker here.
        /// </summary>
        public string Eol { get => this[60]; set => this[60] = value.MaxLength(255); }
    }
}
