/*
 * XML binding for the name of a contact person, split into FirstName and LastName text elements.
 * It is nested inside Contact through that class's ContactPerson property.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "ContactPerson", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialContactPerson
    {
        [XmlElement(ElementName = "FirstName", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string FirstName { get; set; }

        [XmlElement(ElementName = "LastName", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string LastName { get; set; }
    }
}
