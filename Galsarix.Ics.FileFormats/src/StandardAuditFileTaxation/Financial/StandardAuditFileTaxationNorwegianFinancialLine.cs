/*
 * Binds one general ledger Line: account or customer, amounts, tax details, voucher reference, due
 * date and CID. The file reader turns each line into one LedgerTransaction. ReferenceNumber
 * decides which voucher a line joins, and a non-empty CustomerID makes it the debtor line of that
 * voucher.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "Line", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialLine
    {
        /// <summary>
        /// Record identifiers and Analysis entries are bound here but are not copied into ledger
        /// transactions.
        /// </summary>
        [XmlElement(ElementName = "RecordID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string RecordID { get; set; }

        [XmlElement(ElementName = "AccountID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AccountID { get; set; }

        [XmlElement(ElementName = "Analysis", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public List<StandardAuditFileTaxationNorwegianFinancialAnalysis> Analysis { get; set; }

        /// <summary>
        /// When this is non-empty, the reader treats the line as a customer line and looks the
        /// debtor up by this value.
        /// </summary>
        [XmlElement(ElementName = "CustomerID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string CustomerID { get; set; }

        [XmlElement(ElementName = "Description", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Description { get; set; }

        /// <summary>
        /// Null when the element is absent, which the reader counts as a debit of 0.
        /// </summary>
        [XmlElement(ElementName = "DebitAmount", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialDebitAmount DebitAmount { get; set; }

        /// <summary>
        /// The reader takes TaxCode and TaxPercentage from here; an absent element means rate 0 and
        /// no tax code.
        /// </summary>
        [XmlElement(ElementName = "TaxInformation", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialTaxInformation TaxInformation { get; set; }

        /// <summary>
        /// Grouping key for vouchers within a journal. All lines without a reference number share
        /// the null key and so form a single voucher.
        /// </summary>
        [XmlElement(ElementName = "ReferenceNumber", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// Non-nullable, so a line without DueDate carries DateTime.MinValue.
        /// </summary>
        [XmlElement(ElementName = "DueDate", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public DateTime DueDate { get; set; }

        /// <summary>
        /// Copied unchanged into the ledger transaction and voucher Kid.
        /// </summary>
        [XmlElement(ElementName = "CID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Cid { get; set; }

        /// <summary>
        /// Like DebitAmount, a missing element is read as 0.
        /// </summary>
        [XmlElement(ElementName = "CreditAmount", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public StandardAuditFileTaxationNorwegianFinancialCreditAmount CreditAmount { get; set; }
    }
}
