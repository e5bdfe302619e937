/*
 * XML binding that wraps a single decimal Amount. XmlSerializer reads and writes it in invariant
 * XML number form, so a culture's comma separator never appears.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "CreditAmount", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialCreditAmount
    {
        [XmlElement(ElementName = "Amount", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public decimal Amount { get; set; }
    }
}
