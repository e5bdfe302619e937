/*
 * XML binding for the analysis type table. The list carries XmlElement rather than XmlArray, so
 * entries appear as repeated AnalysisTypeTableEntry elements directly inside the table element,
 * with no wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "AnalysisTypeTable", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialAnalysisTypeTable
    {
        [XmlElement(ElementName = "AnalysisTypeTableEntry", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public List<StandardAuditFileTaxationNorwegianFinancialAnalysisTypeTableEntry> AnalysisTypeTableEntry { get; set; }
    }
}
