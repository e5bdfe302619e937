/*
 * Immutable record that Newtonsoft.Json fills with a session id, a sequence of active sessions and
 * an MFA token. Each stays null when its JSON key is missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5AuthResponse
{
    [JsonProperty("SessionId")]
    public string? SessionId { get; init; }

    [JsonProperty("ActiveSessions")]
    public IEnumerable<MonitorG5ActiveSession>? ActiveSessions { get; init; }
    
    [JsonProperty("MfaToken")]
    public string? MfaToken { get; init; }
}
