/*
 * Holds one key, kept apart from AttachmentCustomProperty.SourceEntryId by its CashPayment.
 * prefix.
 */
namespace Galsarix.Ics.FileFormats.CustomProperties
{
    public static class CashPaymentCustomProperty
    {
        public const string SourceEntryId = "CashPayment.SourceEntryId";
    }
}
