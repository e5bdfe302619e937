/*
 * Picks the tax code for a ledger transaction by trying rules in order: end-of-period vouchers get
 * null, and a code already on the transaction is returned as is. A Default VAT class gives "3" for
 * accepted-VAT amounts and "0" otherwise. Anything else is left to the base TaxCodeProvider, which
 * sees the code table through the Values override.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public class VismaAvendoTaxCode : TaxCodeProvider
    {
        private static readonly Dictionary<string, VatClass> TaxCodes = new Dictionary<string, VatClass>
        {
            { "3", VatClass.NoVat },
            { "13", VatClass.Reduced },
            { "15", VatClass.MiddleBracket },
            { "9", VatClass.HighRate },
            { "4", VatClass.DomesticReverseFee }
        };

        protected override Dictionary<string, VatClass> Values => TaxCodes;

        public override string Get(ILedgerTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            if(transaction.VoucherType == VoucherType.EndOfPeriod)
            {
                return null; // A year end transaction should not have a tax code
            }

            if (!string.IsNullOrEmpty(transaction.TaxCode))
            {
                return transaction.TaxCode;
            }

            if (transaction.VatClass == VatClass.Default)
            {
                return transaction.AmountClass == AmountClass.AcceptedVat ? "3" : "0";
            }

            return base.Get(transaction);
        }
    }
}
