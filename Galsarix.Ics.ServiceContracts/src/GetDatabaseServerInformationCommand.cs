/*
 * Command carrying SQL settings, a query string and an optional source id for a database server
 * information request.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class GetDatabaseServerInformationCommand : ClientCommand
    {
        [DataMember]
        public SqlSettings Settings { get; set; }

        [DataMember]
        public string DatabaseQuery { get; set; }

        [DataMember]
        public long? SourceId { get; set; }
    }
}
