/*
 * Describes one table or view by schema, name and optional creation time.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class DatabaseObject
    {
        [DataMember]
        public string Schema { get; set; } = null!;

        [DataMember]
        public string Name { get; set; } = null!;

        [DataMember]
        public DateTime? Created { get; set; }

        /// <summary>
        /// This property has no DataMember, so DataContract serialization does not send it.
        /// </summary>
        public DatabaseColumn[] Columns { get; set; } = null!;
    }
}
