/*
 * Extends SqlSettings with a switch for fetching invoice lines and a path for settlement
 * documents.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class PredatorSettings : SqlSettings
    {
        [DataMember]
        public bool GetInvoiceLines { get; set; }

        [DataMember]
        public string SettlementDocumentPath { get; set; }
    }
}
