/*
 * Holds one delivery row of a customer order as read from JSON, with each property bound by
 * Newtonsoft.Json to the key named in its attribute. The row links to its order, order row,
 * invoice, invoice row and parent by nullable ids, and can carry the invoice row itself nested.
 */
#pragma warning disable CS1591

using System;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
    /// <summary>
    /// Init-only properties are set during deserialization or in an object initializer or
    /// with-expression, and stay fixed afterwards.
    /// </summary>
    public record MonitorG5CustomerOrderDeliveryRow : Library.Json.JsonRecord
    {
        [JsonProperty("Id")]
        public long Id { get; init; }

        [JsonProperty("AffectStockBalance")]
        public bool AffectStockBalance { get; init; }

        [JsonProperty("BusinessTransactionContextType")]
        public int BusinessTransactionContextType { get; init; }

        /// <summary>
        /// Nullable ids come out null when the key is absent or null.
        /// </summary>
        [JsonProperty("CustomerOrderId")]
        public long? CustomerOrderId { get; init; }

        [JsonProperty("CustomerOrderRowId")]
        public long? CustomerOrderRowId { get; init; }

        /// <summary>
        /// Not nullable, so a missing key leaves default(DateTimeOffset).
        /// </summary>
        [JsonProperty("DeliveryDate")]
        public DateTimeOffset DeliveryDate { get; init; }

        [JsonProperty("FreeTextHtml")]
        public string? FreeTextHtml { get; init; }

        [JsonProperty("FreeText")]
        public string? FreeText { get; init; }

        [JsonProperty("InvoiceId")]
        public long? InvoiceId { get; init; }

        [JsonProperty("ParentId")]
        public long? ParentId { get; init; }

        [JsonProperty("ParentInvoiceId")]
        public long? ParentInvoiceId { get; init; }

        [JsonProperty("PickListDeliveryDate")]
        public DateTimeOffset? PickListDeliveryDate { get; init; }

        [JsonProperty("QuantityChangeId")]
        public long? QuantityChangeId { get; init; }

        [JsonProperty("InvoiceRowId")]
        public long? InvoiceRowId { get; init; }

        /// <summary>
        /// Deserialized as a nested object; it stays null when the key is absent.
        /// </summary>
        [JsonProperty("InvoiceRow")]
        public MonitorG5CustomerOrderInvoiceRow? InvoiceRow { get; init; }
    }
}
