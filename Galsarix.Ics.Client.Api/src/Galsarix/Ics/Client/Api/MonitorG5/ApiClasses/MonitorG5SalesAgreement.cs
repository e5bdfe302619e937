/*
 * Holds one sales agreement as it is read from or written to JSON. Newtonsoft.Json binds each
 * property to a key spelled the same as the property. All properties are init-only, so values come
 * from deserialization or an object initializer, and a changed copy is made with a with expression
 * rather than by assignment. Comments and addresses are nested typed objects, each next to its own
 * id property, while the rows are left untyped.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
    /// <summary>
    /// As a record, instances compare by value, so two agreements with equal values in the
    /// properties declared here count as equal even when they are separate objects.
    /// </summary>
    public record MonitorG5SalesAgreement : JsonRecord
    {
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        [JsonProperty("Id")]
        public long Id
        {
            get;
            init;
        }

        /// <summary>
        /// Strings such as this one stay null when the key is missing or its value is null, with no
        /// empty-string default applied.
        /// </summary>
        [JsonProperty("OrderNumber")]
        public string OrderNumber
        {
            get;
            init;
        }

        [JsonProperty("OrderTypeId")]
        public long OrderTypeId
        {
            get;
            init;
        }

        /// <summary>
        /// PeriodStart is a non-nullable DateTimeOffset, so a missing key leaves
        /// DateTimeOffset.MinValue. A JSON null here makes Newtonsoft.Json throw under its default
        /// settings, unlike the nullable dates below.
        /// </summary>
        [JsonProperty("PeriodStart")]
        public DateTimeOffset PeriodStart
        {
            get;
            init;
        }

        /// <summary>
        /// Nullable, so both a missing key and a JSON null give null, which lets callers tell an
        /// absent value from a real one.
        /// </summary>
        [JsonProperty("PeriodEnd")]
        public DateTimeOffset? PeriodEnd
        {
            get;
            init;
        }

        [JsonProperty("AgreementDate")]
        public DateTimeOffset? AgreementDate
        {
            get;
            init;
        }

        [JsonProperty("LastNoticeDate")]
        public DateTimeOffset? LastNoticeDate
        {
            get;
            init;
        }

        [JsonProperty("TerminationDate")]
        public DateTimeOffset? TerminationDate
        {
            get;
            init;
        }

        /// <summary>
        /// Nullable int, so null means the JSON carried no value, whereas non-nullable ints such as
        /// NoticePeriod read a missing key as 0.
        /// </summary>
        [JsonProperty("ExtensionPeriod")]
        public int? ExtensionPeriod
        {
            get;
            init;
        }

        [JsonProperty("CustomerAgreementNumber")]
        public string CustomerAgreementNumber
        {
            get;
            init;
        }

        /// <summary>
        /// The raw integer from the JSON is kept as is, so any code value passes through unchecked,
        /// because this record maps no enum.
        /// </summary>
        [JsonProperty("Status")]
        public int Status
        {
            get;
            init;
        }

        [JsonProperty("ResponsibleId")]
        public long ResponsibleId
        {
            get;
            init;
        }

        [JsonProperty("BusinessContactId")]
        public long? BusinessContactId
        {
            get;
            init;
        }

        [JsonProperty("BusinessContactReferenceId")]
        public long? BusinessContactReferenceId
        {
            get;
            init;
        }

        [JsonProperty("BusinessContactReferenceName")]
        public string BusinessContactReferenceName
        {
            get;
            init;
        }

        [JsonProperty("OurReferenceId")]
        public long? OurReferenceId
        {
            get;
            init;
        }

        [JsonProperty("OurReferenceName")]
        public string OurReferenceName
        {
            get;
            init;
        }

        [JsonProperty("Description")]
        public string Description
        {
            get;
            init;
        }

        /// <summary>
        /// A missing key reads as false, so after deserialization an absent value cannot be told
        /// apart from an explicit false.
        /// </summary>
        [JsonProperty("UseForwardRate")]
        public bool UseForwardRate
        {
            get;
            init;
        }

        /// <summary>
        /// A decimal holds base-10 digits exactly, so a rate such as 10.25 read from JSON
        /// round-trips without binary floating-point rounding.
        /// </summary>
        [JsonProperty("ExchangeRate")]
        public decimal ExchangeRate
        {
            get;
            init;
        }

        /// <summary>
        /// This id and the nested InternalComment object are bound to separate keys and filled
        /// independently. Nothing here checks that the object matches the id, and either may be
        /// null without the other.
        /// </summary>
        [JsonProperty("InternalCommentId")]
        public long? InternalCommentId
        {
            get;
            init;
        }

        /// <summary>
        /// Deserialized into its own type from the JSON object under this key, and left null when
        /// the key is missing or null.
        /// </summary>
        [JsonProperty("InternalComment")]
        public MonitorG5Comment InternalComment
        {
            get;
            init;
        }

        [JsonProperty("ExternalCommentId")]
        public long? ExternalCommentId
        {
            get;
            init;
        }

        [JsonProperty("ExternalComment")]
        public MonitorG5Comment ExternalComment
        {
            get;
            init;
        }

        [JsonProperty("CurrencyId")]
        public long CurrencyId
        {
            get;
            init;
        }

        [JsonProperty("TermLocation")]
        public string TermLocation
        {
            get;
            init;
        }

        [JsonProperty("InvoicingMethod")]
        public long InvoicingMethod
        {
            get;
            init;
        }

        [JsonProperty("VatGroupId")]
        public long VatGroupId
        {
            get;
            init;
        }

        [JsonProperty("IsAccrual")]
        public bool IsAccrual
        {
            get;
            init;
        }

        [JsonProperty("DefaultOrderPrintoutVia")]
        public int DefaultOrderPrintoutVia
        {
            get;
            init;
        }

        [JsonProperty("MailingAddressId")]
        public long? MailingAddressId
        {
            get;
            init;
        }

        /// <summary>
        /// Like the comment objects, this nested address is filled independently of
        /// MailingAddressId and may be null even when that id is set.
        /// </summary>
        [JsonProperty("MailingAddress")]
        public MonitorG5Address MailingAddress
        {
            get;
            init;
        }

        [JsonProperty("DeliveryAddressId")]
        public long? DeliveryAddressId
        {
            get;
            init;
        }

        [JsonProperty("DeliveryAddress")]
        public MonitorG5Address DeliveryAddress
        {
            get;
            init;
        }

        [JsonProperty("CustomerAccountGroupId")]
        public long? CustomerAccountGroupId
        {
            get;
            init;
        }

        /// <summary>
        /// Unlike BusinessContactId, this is non-nullable, so a missing key yields 0 and a JSON
        /// null fails deserialization.
        /// </summary>
        [JsonProperty("InvoiceBusinessContactId")]
        public long InvoiceBusinessContactId
        {
            get;
            init;
        }

        [JsonProperty("ProjectId")]
        public long? ProjectId
        {
            get;
            init;
        }

        [JsonProperty("AftermarketProductRecordId")]
        public long? AftermarketProductRecordId
        {
            get;
            init;
        }

        [JsonProperty("SellerId")]
        public long? SellerId
        {
            get;
            init;
        }

        [JsonProperty("Priority")]
        public int Priority
        {
            get;
            init;
        }

        [JsonProperty("AccrualAccountId")]
        public long? AccrualAccountId
        {
            get;
            init;
        }

        [JsonProperty("InvoiceCurrentMonth")]
        public bool InvoiceCurrentMonth
        {
            get;
            init;
        }

        [JsonProperty("InvoicingInterval")]
        public int InvoicingInterval
        {
            get;
            init;
        }

        [JsonProperty("ComprehensiveInvoiceChoice")]
        public int ComprehensiveInvoiceChoice
        {
            get;
            init;
        }

        [JsonProperty("ReleaseAgreementBasisAutomatically")]
        public bool ReleaseAgreementBasisAutomatically
        {
            get;
            init;
        }

        [JsonProperty("PaymentTermId")]
        public long? PaymentTermId
        {
            get;
            init;
        }

        [JsonProperty("PaymentTermDescription")]
        public string PaymentTermDescription
        {
            get;
            init;
        }

        [JsonProperty("DestinationForDeliveryTerm")]
        public string DestinationForDeliveryTerm
        {
            get;
            init;
        }

        [JsonProperty("GracePeriodInDays")]
        public int? GracePeriodInDays
        {
            get;
            init;
        }

        [JsonProperty("DeliveryMethodId")]
        public long? DeliveryMethodId
        {
            get;
            init;
        }

        [JsonProperty("DeliveryMethodDescription")]
        public string DeliveryMethodDescription
        {
            get;
            init;
        }

        [JsonProperty("DeliveryTermId")]
        public long? DeliveryTermId
        {
            get;
            init;
        }

        [JsonProperty("DeliveryTermDescription")]
        public string DeliveryTermDescription
        {
            get;
            init;
        }

        [JsonProperty("PriceDefinition")]
        public int PriceDefinition
        {
            get;
            init;
        }

        [JsonProperty("UpdateStatusAutomatically")]
        public bool UpdateStatusAutomatically
        {
            get;
            init;
        }

        /// <summary>
        /// Record equality compares this property too, so two copies of the same agreement that
        /// differ only in Version are not equal.
        /// </summary>
        [JsonProperty("Version")]
        public int Version
        {
            get;
            init;
        }

        [JsonProperty("NoticePeriod")]
        public int NoticePeriod
        {
            get;
            init;
        }

        [JsonProperty("PlannedInvoiceDateOffset")]
        public int PlannedInvoiceDateOffset
        {
            get;
            init;
        }

        /// <summary>
        /// A missing key leaves 0. No range is enforced here, so a negative value from the JSON is
        /// kept as is.
        /// </summary>
        [JsonProperty("NumberOfYearsToCreateBasisFor")]
        public int NumberOfYearsToCreateBasisFor
        {
            get;
            init;
        }

        [JsonProperty("CreateAgreementBasis")]
        public bool CreateAgreementBasis
        {
            get;
            init;
        }

        /// <summary>
        /// Typed as object, so Newtonsoft.Json stores the raw token it reads, for example a JArray
        /// for a JSON array, and callers must inspect or convert it themselves. When serialized, it
        /// writes back whatever object was set.
        /// </summary>
        [JsonProperty("Rows")]
        public object Rows
        {
            get;
            init;
        }
    }
}
