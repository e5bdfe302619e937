/*
 * SQL settings for this integration, adding a client number and a compatibility-mode flag, both
 * serialized.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class DaTaxSettings : SqlSettings
    {
        [DataMember]
        public int ClientNumber { get; set; }

        [DataMember]
        public bool CompatibilityMode { get; set; }
    }
}
