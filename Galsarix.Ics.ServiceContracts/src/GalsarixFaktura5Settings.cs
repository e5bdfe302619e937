/*
 * SQL settings extended with a dealer id and a switch for fetching printed invoices.
 */
using System.Runtime.Serialization;
using Galsarix.Ics.FileFormats;
using System.Xml.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class GalsarixFaktura5Settings : SqlSettings
    {
        [DataMember]
        public long DealerId { get; set; }

        [DataMember]
        public bool GetPrintedInvoices { get; set; }
    }
}
