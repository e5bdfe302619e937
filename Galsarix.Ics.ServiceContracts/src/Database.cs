/*
 * Data contract describing one database on a server: its required name, optional status text and
 * optional creation time.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class Database
    {
        [DataMember]
        public string Name { get; set; } = null!;

        [DataMember]
        public string? Status { get; set; }

        [DataMember]
        public DateTime? Created { get; set; }
    }
}
