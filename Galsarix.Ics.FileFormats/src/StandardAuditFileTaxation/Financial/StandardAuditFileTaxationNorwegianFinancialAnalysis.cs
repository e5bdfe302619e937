/*
 * XML binding for one analysis reference: an AnalysisType code and an AnalysisID, both text. These
 * are the same two codes that an analysis type table entry describes.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "Analysis", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialAnalysis
    {
        [XmlElement(ElementName = "AnalysisType", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AnalysisType { get; set; }

        [XmlElement(ElementName = "AnalysisID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AnalysisID { get; set; }
    }
}
