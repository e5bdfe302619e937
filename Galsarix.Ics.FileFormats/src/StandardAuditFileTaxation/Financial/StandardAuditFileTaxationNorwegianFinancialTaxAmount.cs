/*
 * Binds a TaxAmount element holding one decimal amount.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "TaxAmount", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialTaxAmount
    {
        /// <summary>
        /// Parsed as decimal, so a non-numeric value fails deserialization.
        /// </summary>
        [XmlElement(ElementName = "Amount", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public decimal Amount { get; set; }
    }
}
