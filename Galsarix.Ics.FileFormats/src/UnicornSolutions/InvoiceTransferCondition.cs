/*
 * Transfer conditions with implicit values 0 to 3; Unknown is zero.
 */
namespace Galsarix.Ics.FileFormats.UnicornSolutions
{
    public enum InvoiceTransferCondition
    {
        Unknown,
        SendAll,
        ReadyForCollectionWarning,
        CreditorSendsCollectionWarningFirst
    }
}
