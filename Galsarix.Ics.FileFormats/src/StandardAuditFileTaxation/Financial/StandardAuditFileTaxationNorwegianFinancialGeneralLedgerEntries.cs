/*
 * Binds the GeneralLedgerEntries element: entry count, debit and credit totals, and the journals
 * whose transactions the file reader turns into vouchers.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "GeneralLedgerEntries", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialGeneralLedgerEntries
    {
        /// <summary>
        /// The count and both totals are read as given; nothing here checks them against the
        /// journal contents.
        /// </summary>
        [XmlElement(ElementName = "NumberOfEntries", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public long NumberOfEntries { get; set; }

        [XmlElement(ElementName = "TotalDebit", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public decimal TotalDebit { get; set; }

        [XmlElement(ElementName = "TotalCredit", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public decimal TotalCredit { get; set; }

        /// <summary>
        /// Named in the plural but bound to repeated Journal elements. The file reader iterates
        /// this list and groups lines within each journal separately.
        /// </summary>
        [XmlElement(ElementName = "Journal", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public List<StandardAuditFileTaxationNorwegianFinancialJournal> Journals { get; set; }
    }
}
