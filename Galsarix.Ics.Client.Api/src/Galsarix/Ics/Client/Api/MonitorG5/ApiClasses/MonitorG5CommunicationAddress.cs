/*
 * Immutable JSON-mapped record for one communication address, naming its type, value, remarks and
 * contact name. All properties are `required` and init-only.
 */
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5CommunicationAddress : JsonRecord
{
    [JsonProperty("Id")]
    public required long Id { get; init; }

    [JsonProperty("Type")]
    public required MonitorG5CommunicationAddressType Type { get; init; }

    [JsonProperty("CommunicationAddressValue")]
    public required string CommunicationAddressValue { get; init; }

    /// <summary>
    /// Remarks is the only nullable property here: it must still be assigned in an initializer, but
    /// null is accepted.
    /// </summary>
    [JsonProperty("Remarks")]
    public required string? Remarks { get; init; }

    [JsonProperty("RecipientOf")]
    public required int RecipientOf { get; init; }

    [JsonProperty("ContactName")]
    public required string ContactName { get; init; }
}
