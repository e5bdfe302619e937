/*
 * Extends SqlSettings with a single path to a customer database.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class NtfTakstnokkelenSettings : SqlSettings
    {
        [DataMember]
        public string CustomerDatabasePath { get; set; }
    }
}
