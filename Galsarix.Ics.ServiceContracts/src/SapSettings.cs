/*
 * SQL settings extended with an optional serializable company code.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class SapSettings : SqlSettings
    {
        [DataMember]
        public string? CompanyCode { get; set; }
    }
}
