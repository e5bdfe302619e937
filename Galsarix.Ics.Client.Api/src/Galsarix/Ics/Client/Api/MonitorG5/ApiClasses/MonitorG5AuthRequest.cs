/*
 * Immutable record of credentials and a relogin flag, mapped to fixed JSON keys through
 * Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5AuthRequest
{
    [JsonProperty("Username")]
    public string? Username { get; init; }

    [JsonProperty("Password")]
    public string? Password { get; init; }

    /// <summary>
    /// Being a non-nullable bool, this is false unless set.
    /// </summary>
    [JsonProperty("ForceRelogin")]
    public bool ForceRelogin { get; init; }
}
