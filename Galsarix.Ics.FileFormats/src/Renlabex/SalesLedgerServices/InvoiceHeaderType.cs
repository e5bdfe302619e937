namespace Galsarix.Ics.FileFormats.Renlabex.SalesLedgerServices
{
    /// <summary>
    /// Collection is zero, so an unset header type reads as Collection.
    /// </summary>
    public enum InvoiceHeaderType
    {
        // Default value.
        Collection = 0,

        // If the check field indicates that the notification contains several invoices:
        // First notification = from with header type Ledger.
        // After that: One or more invoices as presented up to the Reminder Total with header type Reminder.
        // The last notification = with header type Total.
        Ledger = 1,
        /// <summary>
        /// A multi-invoice notice starts with Ledger, continues with Reminder headers, and ends
        /// with Total.
        /// </summary>
        Reminder = 2,
        Total = 3,
        Invoice = 4,
        DebtColection = 5
    }
}
