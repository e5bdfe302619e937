/*
 * Root XML binding for the whole Norwegian financial audit file. One AuditFile element holds the
 * header, the master files and the general-ledger entries, and its attributes carry the namespace
 * declarations and schema location.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "AuditFile", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialAuditNorwegianFinancialFile
    {
        [XmlElement(ElementName = "Header", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialHeader Header { get; set; }

        [XmlElement(ElementName = "MasterFiles", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialMasterFiles MasterFiles { get; set; }

        [XmlElement(ElementName = "GeneralLedgerEntries", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialGeneralLedgerEntries GeneralLedgerEntries { get; set; }

        /// <summary>
        /// N1 and Xsi sit in the reserved xmlns namespace, so they map to the xmlns:n1 and
        /// xmlns:xsi declarations as plain strings. SchemaLocation is the xsi:schemaLocation
        /// attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "n1", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string N1 { get; set; }

        [XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi { get; set; }

        [XmlAttribute(AttributeName = "schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string SchemaLocation { get; set; }
    }
}
