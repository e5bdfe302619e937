/*
 * XML binding models for the customer part of the audit file, with a container that holds the
 * repeated customers and a wrapper for one debit amount. When the document is deserialized, the
 * Customers container collects every Customer element. The file reader then turns each one into a
 * debtor. Line debit amounts arrive wrapped in the DebitAmount type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "Customer", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialCustomer
    {
        [XmlElement(ElementName = "RegistrationNumber", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string RegistrationNumber { get; set; }

        [XmlElement(ElementName = "Name", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Address", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialAddress Address { get; set; }

        [XmlElement(ElementName = "Contact", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialContact Contact { get; set; }

        /// <summary>
        /// The file reader copies this into the debtor Number and later matches each ledger line's
        /// CustomerID against it.
        /// </summary>
        [XmlElement(ElementName = "CustomerID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string CustomerID { get; set; }

        /// <summary>
        /// Opening and closing balances stay as raw text; nothing here parses them into numbers.
        /// </summary>
        [XmlElement(ElementName = "OpeningDebitBalance", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string OpeningDebitBalance { get; set; }

        [XmlElement(ElementName = "ClosingDebitBalance", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string ClosingDebitBalance { get; set; }
    }

    [XmlRoot(ElementName = "Customers", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialCustomers
    {
        /// <summary>
        /// Because this is an XmlElement on a list, Customer elements sit directly under Customers
        /// with no extra wrapper element.
        /// </summary>
        [XmlElement(ElementName = "Customer", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public List<StandardAuditFileTaxationNorwegianFinancialCustomer> Customer { get; set; }
    }

    [XmlRoot(ElementName = "DebitAmount", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialDebitAmount
    {
        /// <summary>
        /// The file reader reads this through a null-conditional, so a line without a DebitAmount
        /// element counts as a debit of 0.
        /// </summary>
        [XmlElement(ElementName = "Amount", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public decimal Amount { get; set; }
    }
}
