/*
 * SqlSettings extended with the field names holding email address and salesperson, a printed
 * document path format, and switches for fetching invoice lines and dimensions.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class UniMicroSettings : SqlSettings
    {
        [DataMember]
        public string EmailAddressField { get; set; }

        [DataMember]
        public string SalesPersonField { get; set; }

        [DataMember]
        public string PrintedDocumentPathFormat { get; set; }

        [DataMember]
        public bool GetInvoiceLines { get; set; }

        [DataMember]
        public bool GetDimensions { get; set; }
    }
}
