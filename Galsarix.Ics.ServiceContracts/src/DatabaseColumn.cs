/*
 * Describes one database column by name and data type name. Nullable is a three-state value, so it
 * can also be left unset.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class DatabaseColumn
    {
        [DataMember]
        public string Name { get; set; } = null!;

        [DataMember]
        public string DataType { get; set; } = null!;

        [DataMember]
        public bool? Nullable { get; set; }
    }
}
