/*
 * Maps the numbered columns of a layout 308 debtor transaction row (row type 1) onto typed
 * properties, and each property reads and writes one cell through the base class indexer. Dates
 * use the base DateFormat with the invariant culture, and optional dates become a null cell when
 * they have no value. Amounts are stored as whole cents with a trailing sign. A line is either
 * parsed from text or a field sequence, or created blank and filled through the setters, as
 * CdkLayout308FileWriter.AsDebtorCsvLine does.
 */
namespace Galsarix.Ics.FileFormats.Cdk
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Globalization;

    using Galsarix.Ics.Library;

    // see https://www.cdk.no/-/media/Files/03_Om-CDK/00_Maler/Leverand%C3%B8rpakka/CDK-Leverandoerpakken-V2_3.ashx, page 38+39
    public class CdkLayout308DebitorTransactionLine : CdkLayout308CsvLineBase
    {
        /// <summary>
        /// Row type that the column-count constructor writes into a blank line; the general ledger
        /// and service leasing line types use 0 and 5.
        /// </summary>
        public const short Layout308RowType = 1;

        /// <summary>
        /// Column count for a blank line; it has to reach past the highest index used here, 43 for
        /// CustomerGroup.
        /// </summary>
        protected const int Columns = 60;

        /// <summary>
        /// Parses an existing text line by splitting it on the regex delimiter; Layout308RowType
        /// and Columns are not passed on this path.
        /// </summary>
        public CdkLayout308DebitorTransactionLine(int number, string line, string regexColumnDelimiter = ";", char columnDelimiter = ';', string qualifier = null)
            : base(number, line, regexColumnDelimiter, columnDelimiter, qualifier)
        {
        }

        /// <summary>
        /// Builds an empty line of Columns cells tagged with Layout308RowType, ready to be filled
        /// through the setters.
        /// </summary>
        public CdkLayout308DebitorTransactionLine(int number, char columnDelimiter = ';', string qualifier = null)
            : base(Layout308RowType, number, Columns, columnDelimiter, qualifier)
        {
        }

        /// <summary>
        /// Wraps fields that are already split; no row type or column count is passed.
        /// </summary>
        public CdkLayout308DebitorTransactionLine(int number, System.Collections.Generic.IEnumerable<string> csv, char columnDelimiter = ';', string qualifier = null)
            : base(number, csv, columnDelimiter, qualifier)
        {
        }

        /// <summary>
        /// The getter parses column 3 exactly with DateFormat, so a cell in any other format fails
        /// to parse instead of being guessed.
        /// </summary>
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
        /// Column 5; a null date writes a null cell, and ParseDateExactNullable turns such a cell
        /// back into null.
        /// </summary>
        public DateTime? DueDate
        {
            get
            {
                return this[5].ParseDateExactNullable(DateFormat, CultureInfo.InvariantCulture);
            }

            set
            {
                this[5] = value.HasValue ? value.GetValueOrDefault().ToInvariantCultureString(DateFormat) : null;
            }
        }

        public DateTime? DiscountDate
        {
            get
            {
                return this[6].ParseDateExactNullable(DateFormat, CultureInfo.InvariantCulture);
            }

            set
            {
                this[6] = value.HasValue ? value.GetValueOrDefault().ToInvariantCultureString(DateFormat) : null;
            }
        }

        /// <summary>
        /// When IfNotNullOrWhiteSpace yields null, the setter throws ArgumentNullException, so the
        /// required column 7 can't be cleared through this property.
        /// </summary>
        [Required]
        public string VoucherTypeCode
        {
            get
            {
                return this[7];
            }

            set
            {
                this[7] = value.IfNotNullOrWhiteSpace() ?? throw new ArgumentNullException(nameof(value));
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

        public string OrderNumber
        {
            get
            {
                return this[9];
            }

            set
            {
                this[9] = value;
            }
        }

        public DateTime? VoucherDate
        {
            get
            {
                return this[10].ParseDateExactNullable(DateFormat, CultureInfo.InvariantCulture);
            }

            set
            {
                this[10] = value.HasValue ? value.GetValueOrDefault().ToInvariantCultureString(DateFormat) : null;
            }
        }

        public DateTime? InterestStartDate
        {
            get
            {
                return this[11].ParseDateExactNullable(DateFormat, CultureInfo.InvariantCulture);
            }

            set
            {
                this[11] = value.HasValue ? value.GetValueOrDefault().ToInvariantCultureString(DateFormat) : null;
            }
        }

        public string PaymentTerms
        {
            get
            {
                return this[12];
            }

            set
            {
                this[12] = value;
            }
        }

        public string VatCode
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
        /// Column 14 holds the debit as whole cents followed by a plus sign. Writing 12.345 gives
        /// 1234.5, FloorDecimal(0) cuts it to 1234 and the cell becomes "1234+". Reading trims one
        /// trailing "+" and divides 1234 by 100, giving 12.34. When IfNotZero yields null, the ?.
        /// chain stores a null cell.
        /// </summary>
        public decimal DebitAmount
        {
            get
            {
                return (decimal)this[14].TrimEndOnce("+", StringComparison.CurrentCulture).ToInt64() / 100m;
            }

            set
            {
                this[14] = (value * 100m).FloorDecimal(0).IfNotZero()?.ToInvariantCultureString("0").Append("+", "", true);
            }
        }

        /// <summary>
        /// Same encoding as DebitAmount, but in column 15 with a trailing minus: 7.5 is written as
        /// "750-" and reads back as 7.5. The sign marks the column's side, and the value read is
        /// not negative.
        /// </summary>
        public decimal CreditAmount
        {
            get
            {
                return (decimal)this[15].TrimEndOnce("-", StringComparison.CurrentCulture).ToInt64() / 100m;
            }

            set
            {
                this[15] = (value * 100m).FloorDecimal(0).IfNotZero()?.ToInvariantCultureString("0").Append("-", "", true);
            }
        }

        public string ContraAccountNumber
        {
            get
            {
                return this[16];
            }

            set
            {
                this[16] = value;
            }
        }

        public string EuMarking
        {
            get
            {
                return this[17];
            }

            set
            {
                this[17] = value;
            }
        }

        public string BookNumber
        {
            get
            {
                return this[18];
            }

            set
            {
                this[18] = value;
            }
        }

        public string ActivityCode
        {
            get
            {
                return this[19];
            }

            set
            {
                this[19] = value;
            }
        }

        public string SaleType
        {
            get
            {
                return this[20];
            }

            set
            {
                this[20] = value;
            }
        }

        public string ReferenceNumber
        {
            get
            {
                return this[21];
            }

            set
            {
                this[21] = value;
            }
        }

        public string Department
        {
            get
            {
                return this[22];
            }

            set
            {
                this[22] = value;
            }
        }

        public string CalendarId
        {
            get
            {
                return this[23];
            }

            set
            {
                this[23] = value;
            }
        }

        public string OrganisationNumber
        {
            get
            {
                return this[24];
            }

            set
            {
                this[24] = value;
            }
        }

        public string TransactionType
        {
            get
            {
                return this[25];
            }

            set
            {
                this[25] = value;
            }
        }

        /// <summary>
        /// Column 43; columns 26 to 42 have no property here and keep the content the line was
        /// created or parsed with.
        /// </summary>
        public string CustomerGroup
        {
            get
            {
                return this[43];
            }

            set
            {
                this[43] = value;
            }
        }
    }
}
