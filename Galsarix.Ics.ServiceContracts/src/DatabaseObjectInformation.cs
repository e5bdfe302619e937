using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Information about database object in the database. Tables and Views for now...
    /// </summary>
    [DataContract]
    public class DatabaseObjectInformation
    {
        [DataMember]
        public long DatabaseObjectInformationId { get; set; }

        [DataMember]
        public string Instance { get; set; } = null!;

        [DataMember]
        public string Database { get; set; } = null!;

        /// <summary>
        /// Tables and Views both use DatabaseObject; the columns of each are not carried, since
        /// DatabaseObject.Columns is not serialized.
        /// </summary>
        [DataMember]
        public DatabaseObject[] Tables { get; set; } = null!;

        [DataMember]
        public DatabaseObject[] Views { get; set; } = null!;
    }
}
