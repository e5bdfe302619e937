/*
 * SQL settings for this integration, with three serialized switches: invoice lines, printed
 * invoices, and related entries for open entries.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class DuettSettings : SqlSettings
    {
        [DataMember]
        public bool GetInvoiceLines { get; set; }

        [DataMember]
        public bool GetPrintedInvoices { get; set; }

        [DataMember]
        public bool GetRelatedEntriesForOpenEntries { get; set; }
    }
}
