namespace Galsarix.Ics.Library
{
    /// <summary>
    /// What an internal batch holds.
    /// </summary>
    public enum BatchType
    {
        Invoices,
        Payments,
        LedgerTransactions,
        Debtors
    }
}
