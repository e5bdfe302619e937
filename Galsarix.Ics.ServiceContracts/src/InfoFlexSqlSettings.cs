/*
 * SQL settings extended with a printed document path format and an invoice lines switch.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class InfoFlexSqlSettings : SqlSettings
    {
        [DataMember]
        public string PrintedDocumentPathFormat { get; set; }

        [DataMember]
        public bool GetInvoiceLines { get; set; }
    }
}
