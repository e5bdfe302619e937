/*
 * Binds the audit file Header element, which mostly carries descriptive text about the file, its
 * producer and the reporting company. The file reader needs two of its values, the country and
 * default currency codes, and refuses to continue without a header. Every field except Company is
 * kept as a plain string.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "Header", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialHeader
    {
        [XmlElement(ElementName = "AuditFileVersion", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AuditFileVersion { get; set; }

        /// <summary>
        /// Passed through a two-letter length check to become the creditor country. It serves as
        /// the VAT rate country and as the fallback for debtor addresses without a country.
        /// </summary>
        [XmlElement(ElementName = "AuditFileCountry", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AuditFileCountry { get; set; }

        /// <summary>
        /// Kept as text, so no date parsing or validation happens when the file is read.
        /// </summary>
        [XmlElement(ElementName = "AuditFileDateCreated", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AuditFileDateCreated { get; set; }

        [XmlElement(ElementName = "SoftwareCompanyName", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string SoftwareCompanyName { get; set; }

        [XmlElement(ElementName = "SoftwareID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string SoftwareID { get; set; }

        [XmlElement(ElementName = "SoftwareVersion", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// The reporting company's details, bound through its own model type.
        /// </summary>
        [XmlElement(ElementName = "Company", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialCompany Company { get; set; }

        /// <summary>
        /// Every ledger line receives this currency, so it also forms half of the voucher grouping
        /// key. It must pass a three-character check, or the read fails at the first transaction.
        /// </summary>
        [XmlElement(ElementName = "DefaultCurrencyCode", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string DefaultCurrencyCode { get; set; }

        /// <summary>
        /// Selection criteria are kept as one raw string rather than as structured fields.
        /// </summary>
        [XmlElement(ElementName = "SelectionCriteria", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string SelectionCriteria { get; set; }

        [XmlElement(ElementName = "HeaderComment", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string HeaderComment { get; set; }

        [XmlElement(ElementName = "TaxAccountingBasis", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string TaxAccountingBasis { get; set; }

        [XmlElement(ElementName = "UserID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string UserID { get; set; }
    }
}
