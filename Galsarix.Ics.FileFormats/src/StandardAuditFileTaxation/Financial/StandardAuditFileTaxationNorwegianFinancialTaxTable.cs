/*
 * Binds the TaxTable element, a flat container of tax table entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "TaxTable", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialTaxTable
    {
        /// <summary>
        /// Repeated TaxTableEntry elements bind directly into this list.
        /// </summary>
        [XmlElement(ElementName = "TaxTableEntry", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public List<StandardAuditFileTaxationNorwegianFinancialTaxTableEntry> TaxTableEntry { get; set; }
    }
}
