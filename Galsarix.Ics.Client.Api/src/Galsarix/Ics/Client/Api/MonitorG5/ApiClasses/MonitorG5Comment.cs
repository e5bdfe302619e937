/*
 * Immutable record for a comment, mapped to JSON through Newtonsoft attributes whose keys match
 * the property names. Every property is init-only and `required`, so object initializers must set
 * each one.
 */
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5Comment : JsonRecord
{
    [JsonProperty("Id")]
    public required long Id { get; init; }

    [JsonProperty("Text")]
    public required string Text { get; init; }

    /// <summary>
    /// The raw string of the comment.
    /// </summary>
    [JsonProperty("RawText")]
    public required string RawText { get; init; }

    [JsonProperty("HasFileLinks")]
    public required bool HasFileLinks { get; init; }

    /// <summary>
    /// This must be assigned but may be null. The record does not check it against HasFileLinks.
    /// </summary>
    [JsonProperty("FileLinks")]
    public required MonitorG5FileLink[]? FileLinks { get; init; }
}
