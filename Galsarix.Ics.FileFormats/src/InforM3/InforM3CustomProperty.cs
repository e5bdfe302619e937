/*
 * Defines the string keys for InforM3 custom properties. Each key is the namespace name, a dot,
 * then the member's own name. For example, PayerNumber becomes "InforM3.PayerNumber". The keys are
 * built with nameof, so they are compile-time constants. Renaming a member or the namespace
 * therefore changes the key string that any stored or compared value depends on.
 */
namespace Galsarix.Ics.FileFormats.InforM3
{
    public static class InforM3CustomProperty
    {
        /// <summary>
        /// This gives "InforM3.Division". nameof(InforM3) resolves to the last namespace segment,
        /// not the full namespace path.
        /// </summary>
        public const string Division = nameof(InforM3) + "." + nameof(Division);

        public const string PayerNumber = nameof(InforM3) + "." + nameof(PayerNumber);

        public const string CustomerNumber = nameof(InforM3) + "." + nameof(CustomerNumber);

        public const string ExternalCustomerNumber = nameof(InforM3) + "." + nameof(ExternalCustomerNumber);

        public const string BillingYear = nameof(InforM3) + "." + nameof(BillingYear);

        public const string PostingDate = nameof(InforM3) + "." + nameof(PostingDate);

        public const string InvoiceYear = nameof(InforM3) + "." + nameof(InvoiceYear);

        public const string JournalNumber = nameof(InforM3) + "." + nameof(JournalNumber);

        public const string JournalEntryNumber = nameof(InforM3) + "." + nameof(JournalEntryNumber);

        public const string TransactionNumber = nameof(InforM3) + "." + nameof(TransactionNumber);

        public const string VoucherNumber = nameof(InforM3) + "." + nameof(VoucherNumber);

        public const string ResultRowIndex = nameof(InforM3) + "." + nameof(ResultRowIndex);

        public const string RequestUrl = nameof(InforM3) + "." + nameof(RequestUrl);

        public const string CollectionStatusCode = nameof(InforM3) + "." + nameof(CollectionStatusCode);

        public const string PostponedDueDate = nameof(InforM3) + "." + nameof(PostponedDueDate);

        public const string InterestRule = nameof(InforM3) + "." + nameof(InterestRule);

        public const string ReminderCategoryRule = nameof(InforM3) + "." + nameof(ReminderCategoryRule);
    }
}
