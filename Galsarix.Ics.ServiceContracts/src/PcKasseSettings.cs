/*
 * Extends SqlSettings with an invoice line SQL filter, a printed document path format, switches
 * for invoice lines and for ignoring reminder exclusions, and a system currency.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class PcKasseSettings : SqlSettings
    {
        [DataMember]
        public string InvoiceLinesSqlFilter { get; set; }
        [DataMember]
        public string PrintedDocumentPathFormat { get; set; }
        [DataMember]
        public bool GetInvoiceLines { get; set; }
        [DataMember]
        public bool IgnoreExcludeReminders { get; set; }
        [DataMember]
        public string SystemCurrency { get; set; }
    }
}
