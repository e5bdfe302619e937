/*
 * SQL settings extended with switches for external customer and order numbers and for fetching
 * invoice lines.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class HandymanSettings : SqlSettings
    {
        [DataMember]
        public bool UseExternalCustomerNumber { get; set; }

        [DataMember]
        public bool UseExternalOrderNumber { get; set; }

        [DataMember]
        public bool GetInvoiceLines { get; set; }
    }
}
