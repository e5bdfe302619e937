/*
 * Describes one session deserialized from JSON: its identifier, client address and activity times.
 * All of them are set only during initialization and are read-only afterward.
 */
using System;
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;
namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
    public record MonitorG5ActiveSession : JsonRecord
    {
        
        private readonly Int64 id;
        
        /// <summary>
        /// String fields stay null when the JSON omits them or sends null.
        /// </summary>
        private readonly String sessionIdentifier;
        
        private readonly DateTimeOffset lastActivity;
        
        private readonly DateTimeOffset created;
        
        private readonly String clientAddress;
        
        /// <summary>
        /// Unlike the other records, Id binds to the JSON name "$id" and not "Id". A payload that
        /// has only an "Id" property therefore leaves this at 0.
        /// </summary>
        [JsonProperty("$id")]
        public Int64 Id
        {
            get { return id; }
            init { id = value; }
        }
        
        [JsonProperty("SessionIdentifier")]
        public String SessionIdentifier
        {
            get { return sessionIdentifier; }
            init { sessionIdentifier = value; }
        }
        
        [JsonProperty("LastActivity")]
        public DateTimeOffset LastActivity
        {
            get { return lastActivity; }
            init { lastActivity = value; }
        }
        
        [JsonProperty("Created")]
        public DateTimeOffset Created
        {
            get { return created; }
            init { created = value; }
        }
        
        [JsonProperty("ClientAddress")]
        public String ClientAddress
        {
            get { return clientAddress; }
            init { clientAddress = value; }
        }
    }
}
