/*
 * Carries one language entry from JSON, pairing a numeric Id with its Code text and its Phrase.
 */
using Newtonsoft.Json;
using Galsarix.Ics.Library.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5LanguageCode  : JsonRecord
{
    

    [JsonProperty("Id")]
    public long Id { get; init; }

    [JsonProperty("Code")]
    public string Code { get; init; }

    [JsonProperty("Phrase")]
    public string Phrase { get; init; }
}
