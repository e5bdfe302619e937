namespace Galsarix.Ics.FileFormats.Duett
{
    /// <summary>
    /// Values are explicit codes; Rounding uses 1, far below the other voucher codes.
    /// </summary>
    public enum DuettVoucherType
    {
        /// <summary>
        /// Default value indicating that the category is unknown.
        /// </summary>
        Unknown = 0,

        DebtorPayment = 122,
        Invoice = 123,
        CreditNote = 124,
        CashReceipt = 126,
        CustomerLedgerEntry = 199,
        VatEntry = 197,
        Rounding = 1
    }
}
