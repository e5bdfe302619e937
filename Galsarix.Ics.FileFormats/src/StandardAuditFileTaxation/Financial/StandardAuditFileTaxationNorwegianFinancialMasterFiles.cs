/*
 * Binds the MasterFiles section: ledger accounts, customers, the tax table and the analysis type
 * table. The file reader relies only on Customers and fails when that element is missing.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "MasterFiles", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialMasterFiles
    {
        /// <summary>
        /// Accounts, tax table and analysis types bind as their own container types.
        /// </summary>
        [XmlElement(ElementName = "GeneralLedgerAccounts", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialGeneralLedgerAccounts GeneralLedgerAccounts { get; set; }

        /// <summary>
        /// Required by the reader, which converts every customer in it to a debtor before any
        /// journal is read.
        /// </summary>
        [XmlElement(ElementName = "Customers", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialCustomers Customers { get; set; }

        [XmlElement(ElementName = "TaxTable", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialTaxTable TaxTable { get; set; }

        [XmlElement(ElementName = "AnalysisTypeTable", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialAnalysisTypeTable AnalysisTypeTable { get; set; }
    }
}
