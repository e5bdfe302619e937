namespace Galsarix.Ics.FileFormats.VismaContracting
{
    /// <summary>
    ///    The type of the record for professional customers
    /// </summary>
    public enum VismaContractingStandardRecordType
    {
        /// <summary>
        ///     Single VAT entry. If this is set then the amount must contain the increment/decrement of the sales vat
        /// </summary>
        Vat = 0,

        /// <summary>
        ///     A normal ledger account record or a combined VAT+Ledger account
        /// </summary>
        LedgerAccount = 1,

        /// <summary>
        ///     An applied debt, typically this will be the debt of a customer or the credit due to us by a supplier
        /// </summary>
        Invoice = 9
    }
}
