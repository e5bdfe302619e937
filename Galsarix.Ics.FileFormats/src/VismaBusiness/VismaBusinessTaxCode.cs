/*
 * Chooses the tax code written for a ledger transaction, supplying the base provider with its
 * table from code to VAT class.
 */
using System.Collections.Generic;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public class VismaBusinessTaxCode : TaxCodeProvider
    {
        protected override Dictionary<string, VatClass> Values => _taxCodes;

        private static readonly Dictionary<string, VatClass> _taxCodes = new Dictionary<string, VatClass>
        {
            { "3",  VatClass.TwentyFive } ,
            { "15", VatClass.Twelve } ,
            { "6",  VatClass.Six } ,
            { "9",  VatClass.Norm } ,
            { "4",  VatClass.Middle } ,
            { "5",  VatClass.Low }
        };

        /// <summary>
        /// Import/export vouchers, VAT vouchers and transactions with no VAT class get no code. VAT
        /// class Basis gets "0" for sale, purchase or sales-basis amounts and throws for any other
        /// amount class. Every other case goes to the base class's Get.
        /// </summary>
        public override string Get(ILedgerTransaction transaction)
        {
            if (transaction == null)
                throw new System.ArgumentNullException("transaction");
            if (transaction.VoucherType == VoucherType.ImportOrExport)
                return null;

            if (transaction.VoucherType == VoucherType.Vat)
                return null;

            if (transaction.VatClass == VatClass.None)
                return null;

            if (transaction.VatClass == VatClass.Basis)
            {
                if (transaction.AmountClass == AmountClass.Sale || transaction.AmountClass == AmountClass.Purchases || transaction.AmountClass == AmountClass.SalesBasis)
                    return "0";
                else
                    throw new System.Exception("VAT class must be specified when amount class is " + transaction.AmountClass + ". Was missing for " + transaction);
            }

            return base.Get(transaction);
        }
    }
}
