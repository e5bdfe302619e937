/*
 * XML binding for a company bank account that holds only the IBAN as text. The property name's
 * casing differs from the IBANNumber element name it maps to.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "BankAccount", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialBankAccount
    {
        [XmlElement(ElementName = "IBANNumber", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string IbanNumber { get; set; }
    }
}
