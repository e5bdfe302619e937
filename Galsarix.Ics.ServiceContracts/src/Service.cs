/*
 * Serializable description of a service: display name, service name, status and start mode. All
 * four are optional strings, and nothing here parses or validates them.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class Service
    {
        [DataMember]
        public string? DisplayName { get; set; }

        [DataMember]
        public string? ServiceName { get; set; }

        [DataMember]
        public string? Status { get; set; }

        [DataMember]
        public string? StartMode { get; set; }
    }
}
