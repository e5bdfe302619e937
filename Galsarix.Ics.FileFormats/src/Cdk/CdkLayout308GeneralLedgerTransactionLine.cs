/*
 * Maps a layout 308 general ledger row (row type 0, 56 columns) onto typed properties over the
 * base class cells. It uses the same whole-cent amount encoding with a trailing sign as the debtor
 * line. CdkLayout308FileWriter.AsSalesCsvLine builds these lines.
 */
namespace Galsarix.Ics.FileFormats.Cdk
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Globalization;

    using Galsarix.Ics.Library;

    // see https://www.cdk.no/-/media/Files/03_Om-CDK/00_Maler/Leverand%C3%B8rpakka/CDK-Leverandoerpakken-V2_3.ashx, page 39-40
    public class CdkLayout308GeneralLedgerTransactionLine : CdkLayout308CsvLineBase
    {
        public const short Layout308RowType = 0;

        protected const int Columns = 56;

        public CdkLayout308GeneralLedgerTransactionLine(int number, string line, string regexColumnDelimiter = ";", char columnDelimiter = ';', string qualifier = null)
            : base(number, line, regexColumnDelimiter, columnDelimiter, qualifier)
        {
        }

        public CdkLayout308GeneralLedgerTransactionLine(int number, char columnDelimiter = ';', string qualifier = null)
            : base(Layout308RowType, number, Columns, columnDelimiter, qualifier)
        {
        }

        public CdkLayout308GeneralLedgerTransactionLine(int number, System.Collections.Generic.IEnumerable<string> csv, char columnDelimiter = ';', string qualifier = null)
            : base(number, csv, columnDelimiter, qualifier)
        {
        }

        /// <summary>
        /// The setter throws on null or whitespace, so the writer gives a missing department the
        /// value "0".
        /// </summary>
        [Required]
        public string Department
        {
            get
            {
                return this[3];
            }

            set
            {
                this[3] = value.IfNotNullOrWhiteSpace() ?? throw new ArgumentNullException("Department cannot be set to null or whitespace.");
            }
        }

        /// <summary>
        /// Uses the fixed "yyyyMMdd" pattern, an eight-digit year-month-day, and not the base
        /// DateFormat that the other line types use.
        /// </summary>
        [Required]
        public DateTime BookingDate
        {
            get
            {
                return this[4].ParseDateExact("yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None);
            }

            set
            {
                this[4] = value.ToInvariantCultureString("yyyyMMdd");
            }
        }

        public string VoucherNumber
        {
            get
            {
                return this[5];
            }

            set
            {
                this[5] = value;
            }
        }

        /// <summary>
        /// Column 7; column 6 has no property and keeps its initial content.
        /// </summary>
        public string Source
        {
            get
            {
                return this[7];
            }

            set
            {
                this[7] = value;
            }
        }

        /// <summary>
        /// A null cell reads as 0 through ?. and ?? 0L. Otherwise one trailing "+" is trimmed and
        /// the cents are divided by 100, so "2599+" reads as 25.99. Writing cuts to whole cents
        /// with FloorDecimal(0) and stores a null cell when IfNotZero yields null.
        /// </summary>
        public decimal DebitAmount
        {
            get
            {
                return (this[8]?.TrimEndOnce("+", StringComparison.CurrentCulture).ToInt64() ?? 0L) / 100m;
            }

            set
            {
                this[8] = (value * 100m).FloorDecimal(0).IfNotZero()?.ToInvariantCultureString("0").Append("+", "", true);
            }
        }

        /// <summary>
        /// Mirrors DebitAmount in column 9 with a trailing "-", so 25.99 is written as "2599-".
        /// </summary>
        public decimal CreditAmount
        {
            get
            {
                return (this[9]?.TrimEndOnce("-", StringComparison.CurrentCulture).ToInt64() ?? 0L) / 100m;
            }

            set
            {
                this[9] = (value * 100m).FloorDecimal(0).IfNotZero()?.ToInvariantCultureString("0").Append("-", "", true);
            }
        }

        [Required]
        public string VoucherTypeCode
        {
            get
            {
                return this[12];
            }

            set
            {
                this[12] = value.IfNotNullOrWhiteSpace() ?? throw new ArgumentNullException(nameof(value));
            }
        }

        public string Text
        {
            get
            {
                return this[13];
            }

            set
            {
                this[13] = value;
            }
        }

        /// <summary>
        /// Both accessors put "0" in place of a null or whitespace code. A blank cell in parsed
        /// text therefore reads as "0", and this setter never leaves the column blank.
        /// </summary>
        public string VatCode
        {
            get
            {
                return this[14].IfNotNullOrWhiteSpace() ?? "0";
            }

            set
            {
                this[14] = value.IfNotNullOrWhiteSpace() ?? "0";
            }
        }
    }
}
