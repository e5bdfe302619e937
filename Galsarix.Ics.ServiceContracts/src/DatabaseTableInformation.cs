/*
 * Record with its own id that identifies one table by instance, database, owner and table name,
 * and lists its columns as DatabaseColumn entries. Unlike DatabaseObject, this column array is a
 * data member and is serialized.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Information about a table in the database.
    /// </summary>
	[DataContract]
    public class DatabaseTableInformation
    {
        [DataMember]
        public long DatabaseTableInformationId { get; set; }

        [DataMember]
        public string Instance { get; set; } = null!;

        [DataMember]
        public string Database { get; set; } = null!;

        [DataMember]
        public string ObjectOwner { get; set; } = null!;

        [DataMember]
        public string TableName { get; set; } = null!;

        [DataMember]
        public DatabaseColumn[] Columns { get; set; } = null!;
    }
}
