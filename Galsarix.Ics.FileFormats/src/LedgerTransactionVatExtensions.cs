using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public static class LedgerTransactionVatExtensions
    {
        /// <summary>
        /// The VAT on the transaction's amount at its VAT class's rate for the country on its date,
        /// rounded to two decimals; for example 100 at 25 % gives 25.
        /// </summary>
        public static decimal GetVatAmount(this ILedgerTransaction transaction, string countryCode) =>
            Math.Round(transaction.GetAmount() * VatRateMapping.GetVatRate(transaction.VatClass, transaction.Date, countryCode), 2, MidpointRounding.AwayFromZero);
    }
}
