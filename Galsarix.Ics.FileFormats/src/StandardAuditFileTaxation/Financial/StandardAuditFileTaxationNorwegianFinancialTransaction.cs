/*
 * Binds one Transaction element: identifiers, period, several dates, type, description and its
 * ledger lines. The file reader flattens the lines of every transaction in a journal and groups
 * them into vouchers. It stamps each line with this transaction's SystemEntryDate, which also
 * selects the VAT rate in effect.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "Transaction", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialTransaction
    {
        [XmlElement(ElementName = "TransactionID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string TransactionID { get; set; }

        /// <summary>
        /// Period and year stay as strings rather than numbers.
        /// </summary>
        [XmlElement(ElementName = "Period", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Period { get; set; }

        [XmlElement(ElementName = "PeriodYear", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string PeriodYear { get; set; }

        /// <summary>
        /// Bound, but the reader dates lines from SystemEntryDate instead of this.
        /// </summary>
        [XmlElement(ElementName = "TransactionDate", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public DateTime TransactionDate { get; set; }

        [XmlElement(ElementName = "SourceID", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string SourceID { get; set; }

        [XmlElement(ElementName = "TransactionType", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string TransactionType { get; set; }

        [XmlElement(ElementName = "Description", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Description { get; set; }

        /// <summary>
        /// Becomes the Date of each line produced from this transaction and the date for its VAT
        /// rate lookup. A missing element leaves DateTime.MinValue.
        /// </summary>
        [XmlElement(ElementName = "SystemEntryDate", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public DateTime SystemEntryDate { get; set; }

        [XmlElement(ElementName = "GLPostingDate", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public DateTime GLPostingDate { get; set; }

        /// <summary>
        /// A null list here makes the reader throw when it reaches this transaction.
        /// </summary>
        [XmlElement(ElementName = "Line", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public List<StandardAuditFileTaxationNorwegianFinancialLine> Line { get; set; }
    }
}
