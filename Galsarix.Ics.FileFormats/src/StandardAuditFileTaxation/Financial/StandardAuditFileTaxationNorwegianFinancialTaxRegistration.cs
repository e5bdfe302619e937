/*
 * Binds a TaxRegistration element: a registration number and the issuing tax authority, both as
 * text.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "TaxRegistration", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialTaxRegistration
    {
        /// <summary>
        /// Kept as text, so any leading zeros or separators are preserved.
        /// </summary>
        [XmlElement(ElementName = "TaxRegistrationNumber", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string TaxRegistrationNumber { get; set; }

        [XmlElement(ElementName = "TaxAuthority", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string TaxAuthority { get; set; }
    }
}
