/*
 * Maps one project record to and from JSON: a numeric Id plus an optional code and description.
 */
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5Project : JsonRecord
{
    /// <summary>
    /// A missing JSON Id leaves 0.
    /// </summary>
    [JsonProperty("Id")]
    public long Id { get; init; }

    [JsonProperty("Code")]
    public string? Code { get; init; }

    [JsonProperty("Description")]
    public string? Description { get; init; }
}
