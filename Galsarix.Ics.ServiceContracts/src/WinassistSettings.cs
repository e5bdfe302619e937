/*
 * SqlSettings with an optional location id, null when none is given.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class WinassistSettings : SqlSettings
    {
        [DataMember]
        public long? LocationId { get; set; }
    }
}
