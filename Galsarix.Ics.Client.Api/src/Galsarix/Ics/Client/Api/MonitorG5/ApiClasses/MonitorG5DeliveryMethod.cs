/*
 * Holds one delivery method read from MonitorG5 JSON. Newtonsoft binds each property to the JSON
 * key of the same name through its JsonProperty attribute, and the init-only setters fix the
 * values once the record is built or deserialized.
 */
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
    public record MonitorG5DeliveryMethod : JsonRecord
    {
        [JsonProperty(PropertyName = "Id")]
        public long Id { get; init; }

        [JsonProperty(PropertyName = "IsDefault")]
        public bool IsDefault { get; init; }

        [JsonProperty(PropertyName = "Number")]
        public long Number { get; init; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; init; }

        /// <summary>
        /// Typed as object, so this property and ShippingTemplateId accept whatever JSON value
        /// arrives, null included, and callers must check the runtime type before using it.
        /// </summary>
        [JsonProperty(PropertyName = "ShippingServiceId")]
        public object ShippingServiceId { get; init; }

        [JsonProperty(PropertyName = "ShippingTemplateId")]
        public object ShippingTemplateId { get; init; }

        [JsonProperty(PropertyName = "SupplierId")]
        public long SupplierId { get; init; }
    }
}
