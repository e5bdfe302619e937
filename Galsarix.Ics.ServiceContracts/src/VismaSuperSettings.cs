/*
 * SqlSettings with one added switch for whether invoice lines are fetched.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class VismaSuperSettings : SqlSettings
    {
        [DataMember]
        public bool GetInvoiceLines { get; set; }
    }
}
