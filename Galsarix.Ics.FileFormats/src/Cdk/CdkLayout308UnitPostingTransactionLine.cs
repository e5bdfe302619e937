/*
 * Maps a layout 308 unit posting row (row type 3, 60 columns) onto typed properties over the base
 * line's indexed columns, in the same way as the supplier transaction row. It has no invoice, due
 * date, discount date or currency columns, so the shared fields sit at lower indices. Dates use
 * the base DateFormat, and amounts are integer cents with a trailing sign.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Galsarix.Ics.FileFormats.Cdk
{
    public class CdkLayout308UnitPostingTransactionLine : CdkLayout308CsvLineBase
    {
        public const short Layout308RowType = 3;

        protected const int Columns = 60;

        public CdkLayout308UnitPostingTransactionLine(
            int number,
            string line,
            string regexColumnDelimiter = ";",
            char columnDelimiter = ';',
            string qualifier = null)
            : base(number, line, regexColumnDelimiter, columnDelimiter, qualifier)
        {
        }

        /// <summary>
        /// Builds a blank row by passing row type 3 and the 60-column count to the base.
        /// </summary>
        public CdkLayout308UnitPostingTransactionLine(
            int number,
            char columnDelimiter = ';',
            string qualifier = null)
            : base(Layout308RowType, number, Columns, columnDelimiter, qualifier)
        {
        }

        public CdkLayout308UnitPostingTransactionLine(
            int number,
            IEnumerable<string> csv,
            char columnDelimiter = ';',
            string qualifier = null)
            : base(number, csv, columnDelimiter, qualifier)
        {
        }

        [Required]
        public DateTime BookingDate
        {
            get => this[3].ParseDateExact(DateFormat);
            set => this[3] = value.ToInvariantCultureString(DateFormat);
        }

        public string VoucherNumber
        {
            [return: MaybeNull]
            get => this[4];
            set => this[4] = value;
        }

        [Required]
        public string VoucherTypeCode
        {
            [return: NotNull]
            get => this[5];
            // Throws ArgumentNullException for any value on which IfNotNullOrWhiteSpace yields
            // null, which keeps the required voucher type code set.
            set => this[5] = value.IfNotNullOrWhiteSpace() ?? throw new ArgumentNullException(nameof(value));
        }

        public string Text
        {
            [return: MaybeNull]
            get => this[6];
            set => this[6] = value;
        }

        public string VatCode
        {
            [return: MaybeNull]
            get => this[7];
            set => this[7] = value;
        }

        /// <summary>
        /// Stored as integer cents with a trailing "+", so 7.5 is written as "750+". A zero amount,
        /// for which IfNotZero yields nothing, becomes a null column.
        /// </summary>
        public decimal DebitAmount
        {
            get => (this[8]?.TrimEndOnce("+").ToInt64() ?? 0) / 100m;
            set => this[8] = (value * 100m).FloorDecimal(0).IfNotZero() is { } cents ? cents.ToInvariantCultureString("0").Append("+") : null;
        }

        /// <summary>
        /// Encoded exactly like DebitAmount here, trimming and appending "+", whereas the supplier
        /// row's CreditAmount uses a trailing "-".
        /// </summary>
        public decimal CreditAmount
        {
            get => (this[9]?.TrimEndOnce("+").ToInt64() ?? 0) / 100m;
            set => this[9] = (value * 100m).FloorDecimal(0).IfNotZero() is { } cents ? cents.ToInvariantCultureString("0").Append("+") : null;
        }

        public string ContraAccountNumber
        {
            [return: MaybeNull]
            get => this[10];
            set => this[10] = value;
        }
    }
}
