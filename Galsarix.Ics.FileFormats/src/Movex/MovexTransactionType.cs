namespace Galsarix.Ics.FileFormats.Movex
{
    /// <summary>
    /// Unknown is zero and cannot be set directly; other values are explicit codes.
    /// </summary>
    public enum MovexTransactionType
    {
        /// <summary>
        /// Cannot be set directly, but may be returned by other business logic.
        /// </summary>
        Unknown = 0,
        CustomerLedgerInvoice = 10,
        CustomerPayment = 20,
        SupplierLedgerInvoice = 40,
        SupplierPayment = 50,
    }
}
