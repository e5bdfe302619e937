/*
 * SQL settings with one extra serializable flag for using the invoice address.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class SapBusinessOneSettings : SqlSettings
    {
        [DataMember]
        public bool UseInvoiceAddress { get; set; }
    }
}
