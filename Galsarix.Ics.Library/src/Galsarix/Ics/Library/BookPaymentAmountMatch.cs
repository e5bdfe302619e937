namespace Galsarix.Ics.Library
{
    /// <summary>
    /// Categories for how a payment amount matched; an unset value defaults to Unknown, which is
    /// zero.
    /// </summary>
    public enum BookPaymentAmountMatch
    {
        Unknown = 0,
        FullyPaid = 1,
        PartiallyPaid = 2,
        Overpaid = 3
    }
}
