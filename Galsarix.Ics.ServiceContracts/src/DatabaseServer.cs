/*
 * Describes one database server instance: its name, optional default database, the databases found
 * on it and optional exception text.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class DatabaseServer
    {
        [DataMember]
        public string InstanceName { get; set; } = null!;

        [DataMember]
        public string? DefaultDatabase { get; set; }

        [DataMember]
        public Database[] Databases { get; set; } = null!;

        [DataMember]
        public string? Exception { get; set; }
    }
}
