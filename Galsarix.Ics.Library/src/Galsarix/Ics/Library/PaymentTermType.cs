namespace Galsarix.Ics.Library
{
    /// <summary>
    /// How a due date is reckoned from the invoice date.
    /// </summary>
    public enum PaymentTermType
    {
        EndOfCurrentMonth,
        Net30
    }
}
