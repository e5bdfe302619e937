/*
 * Client command that names a service and carries a status and a start mode as free-form strings,
 * plus a restart flag.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class ManageServiceCommand : ClientCommand
    {
        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public string StartMode { get; set; }

        [DataMember]
        public bool Restart { get; set; }
    }
}
