/*
 * SqlSettings extended with a switch for using transactions and string lists of transaction and
 * contra entry types per kind. It also adds a SQL filter for contra entries, a printed document
 * path format and a switch for invoice lines.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class ZiriusSettings : SqlSettings
    {
        [DataMember]
        public bool UseTransactions { get; set; }

        [DataMember]
        public string TransactionTypes { get; set; }

        [DataMember]
        public string ContraEntryTypes { get; set; }

        [DataMember]
        public string InvoiceTransactionTypes { get; set; }

        [DataMember]
        public string PaymentTransactionTypes { get; set; }

        [DataMember]
        public string InterestNoteTransactionTypes { get; set; }

        /// <summary>
        /// Holds SQL filter text as a plain string.
        /// </summary>
        [DataMember]
        public string ContraEntriesSqlFilter { get; set; }

        [DataMember]
        public string PrintedDocumentPathFormat { get; set; }

        [DataMember]
        public bool GetInvoiceLines { get; set; }
    }
}
