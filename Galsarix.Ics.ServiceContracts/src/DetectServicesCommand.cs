/*
 * Command asking the client to detect services, with an optional title and filter string.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class DetectServicesCommand : ClientCommand
    {
        [DataMember]
        public string? Title { get; set; }

        [DataMember]
        public string? Filter { get; set; }
    }
}
