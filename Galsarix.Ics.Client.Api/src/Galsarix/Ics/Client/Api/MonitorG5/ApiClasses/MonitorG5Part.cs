/*
 * Describes one part returned by the MonitorG5 API; being a record, it compares by value across
 * its members rather than by reference.
 */
using Newtonsoft.Json;
using Galsarix.Ics.Library.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5Part  : JsonRecord
{
    

    [JsonProperty("Id")]
    public long Id { get; init; }

    [JsonProperty("PartNumber")]
    public string PartNumber { get; init; }

    [JsonProperty("Description")]
    public string Description { get; init; }

    [JsonProperty("Gs1Code")]
    public string Gs1Code { get; init; }
}
