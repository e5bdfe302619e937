/*
 * Binds one TaxTableEntry: a tax type, its description and its code details.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "TaxTableEntry", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialTaxTableEntry
    {
        [XmlElement(ElementName = "TaxType", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string TaxType { get; set; }

        [XmlElement(ElementName = "Description", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Description { get; set; }

        /// <summary>
        /// Each entry binds a single TaxCodeDetails object rather than a list of them.
        /// </summary>
        [XmlElement(ElementName = "TaxCodeDetails", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialTaxCodeDetails TaxCodeDetails { get; set; }
    }
}
