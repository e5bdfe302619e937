/*
 * Binds the details of one tax code in the tax table, each kept as a plain string.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "TaxCodeDetails", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialTaxCodeDetails
    {
        [XmlElement(ElementName = "TaxCode", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string TaxCode { get; set; }

        [XmlElement(ElementName = "Description", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Description { get; set; }

        /// <summary>
        /// This is a string here, while the TaxPercentage on a line's TaxInformation is a decimal.
        /// Any arithmetic on this value therefore needs explicit parsing.
        /// </summary>
        [XmlElement(ElementName = "TaxPercentage", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string TaxPercentage { get; set; }

        [XmlElement(ElementName = "Country", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Country { get; set; }

        [XmlElement(ElementName = "StandardTaxCode", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string StandardTaxCode { get; set; }

        /// <summary>
        /// Base rate is held as text as well, with no numeric conversion.
        /// </summary>
        [XmlElement(ElementName = "BaseRate", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string BaseRate { get; set; }
    }
}
