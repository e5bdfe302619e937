/*
 * Maps a layout 308 service leasing row (row type 5, 21 columns) onto typed properties. Booking
 * date and voucher number sit in columns 3 and 4, the amounts in 5 and 6, then the transaction
 * code and text. Dates use the base DateFormat, and amounts use the whole-cent encoding with a
 * trailing sign that the other line types share.
 */
namespace Galsarix.Ics.FileFormats.Cdk
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Globalization;

    using Galsarix.Ics.Library;

    // see https://www.cdk.no/-/media/Files/03_Om-CDK/00_Maler/Leverand%C3%B8rpakka/CDK-Leverandoerpakken-V2_3.ashx, page 40+041

    public class CdkLayout308ServiceLeasingTransactionLine : CdkLayout308CsvLineBase
    {
        /// <summary>
        /// Row type tag that the column-count constructor writes into blank lines.
        /// </summary>
        public const short Layout308RowType = 5;

        protected const int Columns = 21;

        public CdkLayout308ServiceLeasingTransactionLine(int number, string line, string regexColumnDelimiter = ";", char columnDelimiter = ';', string qualifier = null)
            : base(number, line, regexColumnDelimiter, columnDelimiter, qualifier)
        {
        }

        public CdkLayout308ServiceLeasingTransactionLine(int number, char columnDelimiter = ';', string qualifier = null)
            : base(Layout308RowType, number, Columns, columnDelimiter, qualifier)
        {
        }

        public CdkLayout308ServiceLeasingTransactionLine(int number, System.Collections.Generic.IEnumerable<string> csv, char columnDelimiter = ';', string qualifier = null)
            : base(number, csv, columnDelimiter, qualifier)
        {
        }

        [Required]
        public DateTime BookingDate
        {
            get
            {
                return this[3].ParseDateExact(DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
            }

            set
            {
                this[3] = value.ToInvariantCultureString(DateFormat);
            }
        }

        public string VoucherNumber
        {
            get
            {
                return this[4];
            }

            set
            {
                this[4] = value;
            }
        }

        /// <summary>
        /// A null cell reads as 0. Otherwise one trailing "+" is trimmed and the cents are divided
        /// by 100, so "1050+" reads as 10.5.
        /// </summary>
        public decimal DebitAmount
        {
            get
            {
                return (this[5]?.TrimEndOnce("+", StringComparison.CurrentCulture).ToInt64() ?? 0L) / 100m;
            }

            set
            {
                this[5] = (value * 100m).FloorDecimal(0).IfNotZero()?.ToInvariantCultureString("0").Append("+", "", true);
            }
        }

        /// <summary>
        /// Column 6 is written with a trailing "-": 3.999 becomes 399.9, is cut to 399 and stored
        /// as "399-", and reads back as 3.99.
        /// </summary>
        public decimal CreditAmount
        {
            get
            {
                return (this[6]?.TrimEndOnce("-", StringComparison.CurrentCulture).ToInt64() ?? 0L) / 100m;
            }

            set
            {
                this[6] = (value * 100m).FloorDecimal(0).IfNotZero()?.ToInvariantCultureString("0").Append("-", "", true);
            }
        }

        /// <summary>
        /// Marked Required, but the setter stores any value, null included, without the check that
        /// the voucher type code setters make.
        /// </summary>
        [Required]
        public string TransactionCode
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

        public string Text
        {
            get
            {
                return this[8];
            }

            set
            {
                this[8] = value;
            }
        }
    }
}
