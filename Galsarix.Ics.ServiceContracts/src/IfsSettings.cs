/*
 * SQL settings extended with an optional company id and domestic currency options.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class IfsSettings : SqlSettings
    {
        [DataMember]
        public int? CompanyId { get; set; }

        [DataMember]
        public bool UseDomesticCurrency { get; set; }

        [DataMember]
        public string DomesticCurrencyCode { get; set; }
    }
}
