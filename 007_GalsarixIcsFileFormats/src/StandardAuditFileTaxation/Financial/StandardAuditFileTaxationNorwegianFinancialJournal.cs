using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    /// <summary>
    /// Holds a single Transaction. If a journal has more than one Transaction element, this model
    /// keeps only one of them.
    /// </summary>
    [XmlRoot(ElementName = "Journal", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialJournal
    {
        [XmlElement(ElementName = "JournalID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string JournalID { get; set; }

        [XmlElement(ElementName = "Description", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Description { get; set; }

        [XmlElement(ElementName = "Type", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Type { get; set; }

        /// <summary>
        /// Must be present; ToLedgerTransactions throws when it is null.
        /// </summary>
        [XmlElement(ElementName = "Transaction", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialTransaction Transaction { get; set; }
    }
}
