/*
 * Shared base for the Unicorn XML writers, holding the principal ID, the date and number formats
 * they use, and the choice of amount each voucher is sent with.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.UnicornSolutions
{
    [FileFormatType(FileFormatType.Xml)]
    public abstract class UnicornBaseWriter : CollectionWriter
    {
        /// <summary>
        /// The "s" pattern gives yyyy-MM-ddTHH:mm:ss, and the invariant culture keeps "." as the
        /// decimal point that the amount patterns expect.
        /// </summary>
        protected const string DateTimeFormat = "s";
        protected IFormatProvider CurrencyFormat { get; } = CultureInfo.InvariantCulture;

        /// <summary>
        /// Configurable ID for Creditor
        /// </summary>
        [Description("Configurable ID for Creditor")]
        public string PrincipalId { get; set; }

        public bool UseInvoiceAmountIfRemainderIsGreater { get; set; }

        /// <summary>
        /// Sends the invoice amount instead of the remainder only when the flag is on, the
        /// remainder is larger and the amount is positive: an amount of 100 with a remainder of 120
        /// gives 100, but an amount of 0 keeps the remainder.
        /// </summary>
        protected decimal GetRemainder(IVoucher voucher)
        {
            if (UseInvoiceAmountIfRemainderIsGreater && voucher.GetRemainder() > voucher.Amount && voucher.Amount > 0)
            {
                return voucher.Amount;
            }

            return voucher.GetRemainder();
        }
    }
}
