/*
 * XML binding for one row of the analysis type table. The row gives a description for an analysis
 * type code and a description for an analysis ID code. All four values are text, so no code format
 * is enforced on read or write.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "AnalysisTypeTableEntry", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialAnalysisTypeTableEntry
    {
        [XmlElement(ElementName = "AnalysisType", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AnalysisType { get; set; }

        [XmlElement(ElementName = "AnalysisTypeDescription", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AnalysisTypeDescription { get; set; }

        [XmlElement(ElementName = "AnalysisID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AnalysisID { get; set; }

        [XmlElement(ElementName = "AnalysisIDDescription", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AnalysisIDDescription { get; set; }
    }
}
