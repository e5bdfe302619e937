/*
 * XML binding for company contact details: a nested ContactPerson element, plus telephone and
 * email as unvalidated text.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "Contact", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialContact
    {
        /// <summary>
        /// The person's name is bound by its own class. When this property is null, the serializer
        /// omits the ContactPerson element on write.
        /// </summary>
        [XmlElement(ElementName = "ContactPerson", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialContactPerson ContactPerson { get; set; }

        [XmlElement(ElementName = "Telephone", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Telephone { get; set; }

        [XmlElement(ElementName = "Email", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Email { get; set; }
    }
}
