/*
 * Holds one translated phrase from the MonitorG5 API, which Newtonsoft reads from JSON into
 * init-only properties.
 */
using Newtonsoft.Json;
using Galsarix.Ics.Library.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5FormReportTranslation  : JsonRecord
{
    

    /// <summary>
    /// Id is typed as string, unlike the long PhraseId beside it.
    /// </summary>
    [JsonProperty("Id")]
    public string Id { get; init; }

    [JsonProperty("Phrase")]
    public string Phrase { get; init; }

    [JsonProperty("PhraseId")]
    public long PhraseId { get; init; }

    [JsonProperty("FormReportTranslationGroupId")]
    public long FormReportTranslationGroupId { get; init; }
}
