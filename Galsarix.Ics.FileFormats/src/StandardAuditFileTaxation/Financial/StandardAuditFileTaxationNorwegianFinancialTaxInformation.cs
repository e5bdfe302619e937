/*
 * Binds a line's TaxInformation: tax type, code, percentage, base and amount.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "TaxInformation", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialTaxInformation
    {
        [XmlElement(ElementName = "TaxType", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string TaxType { get; set; }

        /// <summary>
        /// The reader copies this code onto the ledger transaction unchanged.
        /// </summary>
        [XmlElement(ElementName = "TaxCode", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string TaxCode { get; set; }

        /// <summary>
        /// Given in whole percent; the reader divides it by 100 before the VAT rate lookup, so 25
        /// becomes 0.25.
        /// </summary>
        [XmlElement(ElementName = "TaxPercentage", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public decimal TaxPercentage { get; set; }

        /// <summary>
        /// Tax base and amount are bound but not read into ledger transactions.
        /// </summary>
        [XmlElement(ElementName = "TaxBase", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public decimal TaxBase { get; set; }

        [XmlElement(ElementName = "TaxAmount", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialTaxAmount TaxAmount { get; set; }
    }
}
