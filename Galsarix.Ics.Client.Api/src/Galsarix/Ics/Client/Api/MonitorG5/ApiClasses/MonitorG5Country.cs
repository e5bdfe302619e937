/*
 * Immutable JSON-mapped record for a country, with an id, a code, a description and an active
 * flag. Every property is `required` and init-only.
 */
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5Country : JsonRecord
{
    [JsonProperty("Id")]
    public required long Id { get; init; }

    [JsonProperty("Code")]
    public required string Code { get; init; }

    [JsonProperty("Description")]
    public required string Description { get; init; }

    [JsonProperty("IsActive")]
    public required bool IsActive { get; init; }
}
