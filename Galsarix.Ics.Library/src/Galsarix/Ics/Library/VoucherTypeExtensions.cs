namespace Galsarix.Ics.Library
{
    public static class VoucherTypeExtensions
    {
        /// <summary>
        /// True for the invoice types and their credit notes, whatever name the source system gives them
        /// ("Only invoices and credit notes are supported" where a caller rejects the others); payments are not.
        /// </summary>
        public static bool IsInvoice(this VoucherType voucherType) => voucherType switch
        {
            VoucherType.Invoice => true,
            VoucherType.invoice => true,
            VoucherType.Faktura => true,
            VoucherType.CustomerInvoice => true,
            VoucherType.CustomerInterimInvoice => true,
            VoucherType.NaturalPersonInvoice => true,
            VoucherType.InvoiceWithoutMonitoring => true,
            VoucherType.ForwardedInvoice => true,
            VoucherType.CreditNote => true,
            VoucherType.creditNote => true,
            VoucherType.Credit => true,
            VoucherType.CreditInvoice => true,
            VoucherType.CreditMemo => true,
            VoucherType.CustomerCreditInvoice => true,
            VoucherType.CustomerCreditNote => true,
            VoucherType.NaturalPersonCreditNote => true,
            VoucherType.Kreditfaktura => true,
            VoucherType.Kreditnota => true,
            _ => false
        };

        /// <summary>
        /// A voucher of unspecified type is handled as an invoice.
        /// </summary>
        public static bool IsInvoiceOrUnspecified(this VoucherType voucherType)
            => voucherType == VoucherType.Unspecified || voucherType.IsInvoice();

        /// <summary>
        /// True for the supplier side: supplier (purchase) invoices and credit notes.
        /// </summary>
        public static bool IsSupplier(this VoucherType voucherType) => voucherType switch
        {
            VoucherType.Supplier => true,
            VoucherType.SupplierInvoice => true,
            VoucherType.SupplierCreditNote => true,
            VoucherType.SupplierCredit => true,
            VoucherType.Purchase => true,
            VoucherType.PurchaseInvoice => true,
            VoucherType.PurchaseCreditnote => true,
            VoucherType.PurchaseCreditInvoice => true,
            VoucherType.IncomingInvoice => true,
            VoucherType.IncomingCreditMemo => true,
            VoucherType.DebitSupplierInvoice => true,
            _ => false
        };
    }
}
