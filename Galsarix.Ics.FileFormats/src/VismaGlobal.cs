/*
 * Maps voucher types to default voucher type numbers and ledger transactions to default tax codes,
 * and throws for any case it does not cover.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;

namespace Galsarix.Ics.FileFormats
{
    public class VismaGlobal
    {
        /// <summary>
        /// Only the four invoice and credit-note types are mapped; Payment, orders and any other
        /// type throw.
        /// </summary>
        public static int GetDefaultVoucherType(VoucherType voucherType)
        {
            if (voucherType == VoucherType.SalesInvoice)
            {
                return 1;
            }
            else if (voucherType == VoucherType.SalesCreditnote)
            {
                return 2;
            }
            else if (voucherType == VoucherType.PurchaseInvoice)
            {
                return 17;
            }
            else if (voucherType == VoucherType.PurchaseCreditnote)
            {
                return 28;
            }
            throw new Exception("Unknown voucher type " + voucherType);
        }

        public static int GetDefaultTaxCode(ILedgerTransaction t)
        {
            // Code 0 is returned for anything outside the general ledger, and for purchase
            // vouchers. It is also returned for exempt (both spellings) or zero amount classes,
            // and for outside-EU, reverse-charge and special-rules VAT classes. Only the remaining
            // general-ledger sales transactions reach the VAT class checks below, and an unmatched
            // class throws with the transaction's details.
            if (t.LedgerType != LedgerType.GeneralLedger || t.VoucherType == VoucherType.PurchaseInvoice || t.VoucherType == VoucherType.PurchaseCreditnote
                    || t.AmountClass == AmountClass.Exempt || t.AmountClass == AmountClass.Excempt || t.AmountClass == AmountClass.Zero || t.VatClass == VatClass.OutsideEU
                    || t.VatClass == VatClass.ReverseCharge || t.VatClass == VatClass.SpecialRules)
            {
                return 0;
            }
            if (t.VatClass == VatClass.Standard)
            {
                return 1;
            }
            if (t.VatClass == VatClass.Partial)
            {
                return 2;
            }
            if (t.VatClass == VatClass.Special)
            {
                return 3;
            }
            throw new Exception("Unable to determine default tax code for transaction " + t.VoucherNumber + " (" + t.LedgerType + " account " + t.AccountNumber + "). VatClass " + t.VatClass + ", AmountClass " + t.AmountClass);
        }
    }
}
