/*
 * Command carrying SQL settings, a database name and an object information id for a database
 * object information request.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class GetDatabaseObjectInformationCommand : ClientCommand
    {
        [DataMember]
        public SqlSettings Settings { get; set; }

        [DataMember]
        public long DatabaseObjectInformationId { get; set; }

        [DataMember]
        public string Database { get; set; }
    }
}
