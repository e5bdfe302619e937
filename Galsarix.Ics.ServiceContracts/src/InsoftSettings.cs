/*
 * SQL settings extended with an optional client number.
 */
using Galsarix.Ics.FileFormats;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class InsoftSettings : SqlSettings
    {
        [DataMember]
        public int? ClientNumber { get; set; }
    }
}
