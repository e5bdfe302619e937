/*
 * Maps one file-link entry from MonitorG5 API JSON onto an immutable record; each attribute name
 * matches its JSON key. Any key missing from the payload leaves its property at the default: ids
 * read 0, flags false, strings null.
 */
using Newtonsoft.Json;
using Galsarix.Ics.Library.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5FileLink  : JsonRecord
{
    [JsonProperty("Id")]
    public long Id { get; init; }

    [JsonProperty("FilePathId")]
    public long FilePathId { get; init; }

    [JsonProperty("FileLinkContainerId")]
    public long FileLinkContainerId { get; init; }

    [JsonProperty("IsDefault")]
    public bool IsDefault { get; init; }

    [JsonProperty("IsGenerated")]
    public bool IsGenerated { get; init; }

    [JsonProperty("Filename")]
    public string Filename { get; init; }

    [JsonProperty("Directory")]
    public string Directory { get; init; }

    /// <summary>
    /// Orientation and PrinterType stay raw numbers; nothing here maps them to named values.
    /// </summary>
    [JsonProperty("Orientation")]
    public long Orientation { get; init; }

    [JsonProperty("AutomaticPrintOut")]
    public bool AutomaticPrintOut { get; init; }

    [JsonProperty("GenerateCopies")]
    public bool GenerateCopies { get; init; }

    [JsonProperty("AllowExternalEditing")]
    public bool AllowExternalEditing { get; init; }

    [JsonProperty("PrinterType")]
    public int PrinterType { get; init; }
}
