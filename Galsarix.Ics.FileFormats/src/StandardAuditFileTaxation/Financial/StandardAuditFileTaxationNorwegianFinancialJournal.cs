/*
 * Binds one Journal element and its transactions. The file reader handles each journal on its own,
 * grouping the lines of all its transactions into vouchers.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    /// <summary>
    /// Holds every Transaction of the journal.
    /// </summary>
    [XmlRoot(ElementName = "Journal", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialJournal
    {
        /// <summary>
        /// Identifier and description are read as text and are not copied into the vouchers built
        /// from this journal.
        /// </summary>
        [XmlElement(ElementName = "JournalID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string JournalID { get; set; }

        [XmlElement(ElementName = "Description", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Description { get; set; }

        /// <summary>
        /// The journal type stays a raw string, with no mapping to an enum.
        /// </summary>
        [XmlElement(ElementName = "Type", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Type { get; set; }

        /// <summary>
        /// Every Transaction element of the journal, in file order.
        /// </summary>
        [XmlElement(ElementName = "Transaction", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public List<StandardAuditFileTaxationNorwegianFinancialTransaction> Transaction { get; set; }
    }
}
