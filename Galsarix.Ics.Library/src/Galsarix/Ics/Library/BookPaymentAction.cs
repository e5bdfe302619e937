/*
 * Codes for the outcome of booking a payment; Unknown is zero, so an unset value reads as Unknown.
 */
namespace Galsarix.Ics.Library
{
    public enum BookPaymentAction
    {
        Unknown = 0,
        NoMatch = 1,
        OnDebtorAccount = 2,
        OnInvoice = 3,
        RegisteredAsDraft = 4,
        Rejected = 5,
        Failure = 6,
        Duplicate = 7,
        Skipped = 8,
        Fulfilled = 9
    }
}
