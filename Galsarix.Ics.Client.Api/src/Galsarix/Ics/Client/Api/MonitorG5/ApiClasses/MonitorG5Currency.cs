/*
 * Immutable JSON-mapped record for a currency, holding only its id and code.
 */
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5Currency : JsonRecord
{
    [JsonProperty("Id")]
    public required long Id { get; init; }

    [JsonProperty("Code")]
    public required string Code { get; init; }
}
