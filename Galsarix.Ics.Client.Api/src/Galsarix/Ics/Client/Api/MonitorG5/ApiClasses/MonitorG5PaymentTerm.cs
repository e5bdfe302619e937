/*
 * Reads a payment term from MonitorG5 JSON into an immutable record. Three members are typed
 * object, so Newtonsoft fills them with whatever arrives: a JSON object becomes a JObject, an
 * array becomes a JArray, and a primitive becomes its CLR value.
 */
using Newtonsoft.Json;
using Galsarix.Ics.Library.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5PaymentTerm  : JsonRecord
{
    

    [JsonProperty("Id")]
    public long Id { get; init; }

    [JsonProperty("Number")]
    public long Number { get; init; }

    [JsonProperty("Description")]
    public object Description { get; init; }

    [JsonProperty("GracePeriodInDays")]
    public long GracePeriodInDays { get; init; }

    [JsonProperty("IsFreeDeliveryMonth")]
    public bool IsFreeDeliveryMonth { get; init; }

    [JsonProperty("Method")]
    public long Method { get; init; }

    /// <summary>
    /// The attribute keeps the wire key "AddDaysToEOM", while the property is cased differently.
    /// </summary>
    [JsonProperty("AddDaysToEOM")]
    public long AddDaysToEom { get; init; }

    [JsonProperty("IsDefault")]
    public bool IsDefault { get; init; }

    [JsonProperty("InvoiceType")]
    public long InvoiceType { get; init; }

    [JsonProperty("PaymentMethodId")]
    public object PaymentMethodId { get; init; }

    [JsonProperty("CompanyIds")]
    public object CompanyIds { get; init; }
}
