/*
 * Maps the columns of a layout 308 supplier transaction row (row type 2, 68 columns) onto typed
 * properties that read and write the base line's indexed columns directly. Every property access
 * therefore goes through the stored column text. Dates use the base DateFormat in invariant
 * culture, and money columns hold whole cents with a trailing sign character. A row is built by
 * parsing a delimited line, by wrapping an existing column sequence, or as a blank row whose row
 * type and column count are passed to the base.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Galsarix.Ics.FileFormats.Cdk
{
    public class CdkLayout308SupplierTransactionLine : CdkLayout308CsvLineBase
    {
        public const short Layout308RowType = 2;

        protected const int Columns = 68;

        public CdkLayout308SupplierTransactionLine(
            int number,
            string line,
            string regexColumnDelimiter = ";",
            char columnDelimiter = ';',
            string qualifier = null)
            : base(number, line, regexColumnDelimiter, columnDelimiter, qualifier)
        {
        }

        /// <summary>
        /// Builds a blank row by passing the row type and the 68-column count to the base, while
        /// the other two constructors take their columns from the input.
        /// </summary>
        public CdkLayout308SupplierTransactionLine(
            int number,
            char columnDelimiter = ';',
            string qualifier = null)
            : base(Layout308RowType, number, Columns, columnDelimiter, qualifier)
        {
        }

        public CdkLayout308SupplierTransactionLine(
            int number,
            IEnumerable<string> csv,
            char columnDelimiter = ';',
            string qualifier = null)
            : base(number, csv, columnDelimiter, qualifier)
        {
        }

        /// <summary>
        /// Column 3 is parsed with ParseDateExact, which has no nullable fallback, unlike DueDate.
        /// </summary>
        [Required]
        public DateTime BookingDate
        {
            get => this[3].ParseDateExact(DateFormat);
            set => this[3] = value.ToInvariantCultureString(DateFormat);
        }

        public string InvoiceNumber
        {
            [return: MaybeNull]
            get => this[4];
            set => this[4] = value;
        }

        public string VoucherNumber
        {
            [return: MaybeNull]
            get => this[5];
            set => this[5] = value;
        }

        /// <summary>
        /// Assigning null writes a null column; any other value is formatted with DateFormat.
        /// </summary>
        public DateTime? DueDate
        {
            [return: MaybeNull]
            get => this[6].ParseDateExactNullable(DateFormat);
            set => this[6] = value?.ToInvariantCultureString(DateFormat);
        }

        public DateTime? DiscountDate
        {
            [return: MaybeNull]
            get => this[7].ParseDateExactNullable(DateFormat);
            set => this[7] = value?.ToInvariantCultureString(DateFormat);
        }

        [Required]
        public string VoucherTypeCode
        {
            [return: NotNull]
            get => this[8];
            // Throws ArgumentNullException whenever IfNotNullOrWhiteSpace yields null, so this
            // required column cannot be set empty through the property.
            set => this[8] = value.IfNotNullOrWhiteSpace() ?? throw new ArgumentNullException(nameof(value));
        }

        public string Text
        {
            [return: MaybeNull]
            get => this[9];
            set => this[9] = value;
        }

        public DateTime? VoucherDate
        {
            [return: MaybeNull]
            get => this[10].ParseDateExactNullable(DateFormat);
            set => this[10] = value?.ToInvariantCultureString(DateFormat);
        }

        public string PaymentTerms
        {
            [return: MaybeNull]
            get => this[11];
            set => this[11] = value;
        }

        public string VatCode
        {
            [return: MaybeNull]
            get => this[12];
            set => this[12] = value;
        }

        /// <summary>
        /// Stored as integer cents with a trailing plus sign: 12.34 is written as "1234+" and read
        /// back by trimming one "+", parsing to Int64 and dividing by 100. An empty column reads as
        /// 0. A zero amount, for which IfNotZero yields nothing, is written as a null column rather
        /// than "0+".
        /// </summary>
        public decimal VatAmount
        {
            get => (this[13]?.TrimEndOnce("+").ToInt64() ?? 0) / 100m;
            set => this[13] = (value * 100m).FloorDecimal(0).IfNotZero() is { } cents ? cents.ToInvariantCultureString("0").Append("+") : null;
        }

        public decimal DebitAmount
        {
            get => (this[14]?.TrimEndOnce("+").ToInt64() ?? 0) / 100m;
            set => this[14] = (value * 100m).FloorDecimal(0).IfNotZero() is { } cents ? cents.ToInvariantCultureString("0").Append("+") : null;
        }

        /// <summary>
        /// Uses the same cent encoding as DebitAmount but with a trailing minus sign, so 5.00 is
        /// stored as "500-".
        /// </summary>
        public decimal CreditAmount
        {
            get => (this[15]?.TrimEndOnce("-").ToInt64() ?? 0) / 100m;
            set => this[15] = (value * 100m).FloorDecimal(0).IfNotZero() is { } cents ? cents.ToInvariantCultureString("0").Append("-") : null;
        }

        /// <summary>
        /// Assigning null writes a null column, but the getter maps an empty column to 0 through
        /// the ?? 0 fallback, so reads give 0 rather than null.
        /// </summary>
        public decimal? DebitCurrencyAmount
        {
            [return: MaybeNull]
            get => (this[16]?.TrimEndOnce("+").ToInt64Nullable(false) ?? 0) / 100m;
            set => this[16] = (value * 100m)?.FloorDecimal(0).IfNotZero() is { } cents ? cents.ToInvariantCultureString("0").Append("+") : null;
        }

        public decimal? CreditCurrencyAmount
        {
            [return: MaybeNull]
            get => (this[17]?.TrimEndOnce("-").ToInt64Nullable(false) ?? 0) / 100m;
            set => this[17] = (value * 100m)?.FloorDecimal(0).IfNotZero() is { } cents ? cents.ToInvariantCultureString("0").Append("-") : null;
        }

        public string CurrencyCode
        {
            [return: MaybeNull]
            get => this[18];
            set => this[18] = value;
        }

        public string ContraAccountNumber
        {
            [return: MaybeNull]
            get => this[19];
            set => this[19] = value;
        }
    }
}
