/*
 * SQL settings for this integration, adding an integer company id.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class ExtensorSettings : SqlSettings
    {
        [DataMember]
        public int CompanyId { get; set; }
    }
}
