/*
 * Extends SqlSettings with optional clinic and user ids, where null means the id is not set.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class NextsysFlexiSettings : SqlSettings
    {
        [DataMember]
        public int? ClinicId { get; set; }

        [DataMember]
        public int? UserId { get; set; }
    }
}
