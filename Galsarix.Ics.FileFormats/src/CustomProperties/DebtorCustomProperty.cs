/*
 * Holds string keys that name custom properties on debtor records, each key beginning with
 * "Debtor.". Because the members are compile-time constants, the literal text is copied into any
 * assembly that uses them. Changing a value therefore only takes effect in callers after they are
 * recompiled, and keys already stored under the old text will no longer match.
 */
using System;

namespace Galsarix.Ics.FileFormats.CustomProperties
{
    /// <summary>
    /// Static, so it is never instantiated and serves only as a home for the key constants.
    /// </summary>
    public static class DebtorCustomProperty
    {
        /// <summary>
        /// The other keys repeat their member name after "Debtor." (Gln is written "GLN"), but this
        /// one drops the word Debtor.
        /// </summary>
        public const string AlternativeDebtorName = "Debtor.AlternativeName";
        public const string Gln = "Debtor.GLN";
        public const string NoVat = "Debtor.NoVat";
        public const string IsPrivatePerson = "Debtor.IsPrivatePerson";
        public const string SourceEntryId = "Debtor.SourceEntryId";
        public const string AddressSourceEntryId = "Debtor.AddressSourceEntryId";
        public const string OurReference = "Debtor.OurReference";
        public const string InvoiceEmail = "Debtor.InvoiceEmail";
        public const string InvoiceText = "Debtor.InvoiceText";
        public const string VatNumber = "Debtor.VatNumber";
        public const string DefaultCurrencyCode = "Debtor.DefaultCurrencyCode";
        public const string DefaultPaymentTermsCode = "Debtor.DefaultPaymentTermsCode";
        public const string DefaultPaymentTermsName = "Debtor.DefaultPaymentTermsName";
        public const string DefaultDeliveryTermsName = "Debtor.DefaultDeliveryTermsName";
        public const string LastModifiedDateTimeOffset = "Debtor.LastModifiedDateTimeOffset";
        public const string DeletedAtDateTimeOffset = "Debtor.DeletedAtDateTimeOffset";
        public const string ExternalCustomerNumber = "Debtor.ExternalCustomerNumber";
        public const string Type = "Debtor.Type";
        public const string BirthDate = "Debtor.BirthDate";
        public const string DateModified = "Debtor.DateModified";
        public const string CreditLimit = "Debtor.CreditLimit";
        public const string CreditLimitCurrency = "Debtor.CreditLimitCurrency";
        public const string LanguageCode = "Debtor.LanguageCode";
        public const string BankAccountNumber = "Debtor.BankAccountNumber";
        public const string ContactPersonsJson = "Debtor.ContactPersonsJson";
    }
}
