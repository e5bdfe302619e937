/*
 * XML binding for one general-ledger account in the Norwegian financial audit file namespace.
 * XmlSerializer maps each property to the child element of the same name.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    /// <summary>
    /// The root name Account applies only when this type is serialized on its own. When it is
    /// nested, the element name comes from the parent property's XmlElement attribute.
    /// </summary>
    [XmlRoot(ElementName = "Account", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialAccount
    {
        [XmlElement(ElementName = "AccountID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AccountID { get; set; }

        [XmlElement(ElementName = "AccountDescription", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AccountDescription { get; set; }

        [XmlElement(ElementName = "StandardAccountID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string StandardAccountID { get; set; }

        [XmlElement(ElementName = "AccountType", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AccountType { get; set; }

        /// <summary>
        /// Balances and the creation date are strings, so the serializer copies their text
        /// unchanged and does no number or date parsing. Callers must format and parse them.
        /// </summary>
        [XmlElement(ElementName = "OpeningDebitBalance", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string OpeningDebitBalance { get; set; }

        [XmlElement(ElementName = "ClosingDebitBalance", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string ClosingDebitBalance { get; set; }

        [XmlElement(ElementName = "AccountCreationDate", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AccountCreationDate { get; set; }
    }
}
