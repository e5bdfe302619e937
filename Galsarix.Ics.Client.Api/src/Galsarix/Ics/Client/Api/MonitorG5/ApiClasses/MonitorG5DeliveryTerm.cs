/*
 * Holds one delivery term read from MonitorG5 JSON as a record, so two instances compare by value.
 * Each property maps to the identically named JSON key through its JsonProperty attribute, and the
 * init-only setters keep the values fixed after construction.
 */
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
    public record MonitorG5DeliveryTerm : JsonRecord
    {
        [JsonProperty(PropertyName = "Id")]
        public long Id { get; init; }

        [JsonProperty(PropertyName = "IsDefault")]
        public bool IsDefault { get; init; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; init; }

        [JsonProperty(PropertyName = "Number")]
        public long Number { get; init; }

        [JsonProperty(PropertyName = "Destination")]
        public string Destination { get; init; }

        [JsonProperty(PropertyName = "TermLocation")]
        public string TermLocation { get; init; }

        [JsonProperty(PropertyName = "TermCode")]
        public string TermCode { get; init; }

        /// <summary>
        /// Payer is a plain int, so a key missing from the JSON leaves it at 0.
        /// </summary>
        [JsonProperty(PropertyName = "Payer")]
        public int Payer { get; init; }

        /// <summary>
        /// Nullable, so an absent or null JSON value stays null here rather than becoming 0; it
        /// holds at most one number.
        /// </summary>
        [JsonProperty(PropertyName = "CompanyIds")]
        public long? CompanyIds { get; init; }
    }
}
