/*
 * XML binding for the company block. The registration number and name are text, and the address,
 * contact, tax registration and bank account are nested elements, each bound by its own class in
 * this namespace.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "Company", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialCompany
    {
        [XmlElement(ElementName = "RegistrationNumber", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string RegistrationNumber { get; set; }

        [XmlElement(ElementName = "Name", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Name { get; set; }

        /// <summary>
        /// Each nested property is a single object rather than a list, so one element of each kind
        /// is read or written. A null property leaves its element out when serializing.
        /// </summary>
        [XmlElement(ElementName = "Address", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialAddress Address { get; set; }

        [XmlElement(ElementName = "Contact", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialContact Contact { get; set; }

        [XmlElement(ElementName = "TaxRegistration", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialTaxRegistration TaxRegistration { get; set; }

        [XmlElement(ElementName = "BankAccount", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialBankAccount BankAccount { get; set; }
    }
}
