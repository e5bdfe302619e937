using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
    /// <summary>
    /// DTO linking a customer's own part number to a part. Being a record, two links are equal only
    /// when all four values match, so the same Id with another number differs. A missing PartId in
    /// JSON reads as 0.
    /// </summary>
    public record MonitorG5CustomerPartLink : JsonRecord
    {
        /// <summary>
        ///     ID of the link. Internal ID.
        ///     DE-005395060
        /// </summary>
        [JsonProperty("Id")]
        public long Id { get; init; }

        /// <summary>
        ///     Company specific part number. E.g. the part number which is printed on an invoice.
        ///     DE-005247585
        /// </summary>
        [JsonProperty("CustomerPartNumber")]
        public string CustomerPartNumber { get; init; }

        /// <summary>
        ///     Global Standard 1 article code if assigned.
        ///     DE-003826180
        /// </summary>
        [JsonProperty("Gs1Code")]
        public string? Gs1Code { get; init; }

        /// <summary>
        ///     Link to the part.
        ///     DE-005247586
        /// </summary>
        [JsonProperty("PartId")]
        public long PartId { get; init; }
    }
}
