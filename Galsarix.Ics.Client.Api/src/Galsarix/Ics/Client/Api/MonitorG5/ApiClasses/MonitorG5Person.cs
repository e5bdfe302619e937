/*
 * Maps one person record to and from JSON: a numeric Id and optional name parts.
 */
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5Person : JsonRecord
{
    /// <summary>
    /// A missing JSON Id leaves 0.
    /// </summary>
    [JsonProperty("Id")]
    public long Id { get; init; }

    [JsonProperty("FirstName")]
    public string? FirstName { get; init; }

    [JsonProperty("LastName")]
    public string? LastName { get; init; }
}
