/*
 * Maps a PaymentMeans entry and the payee account it points to. The invoice keeps a list of these,
 * each with a type code, a due date and one PayeeFinancialAccount. That account carries the
 * account ID, a payment instruction ID and the bank branch element.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "PayeeFinancialAccount", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1PayeeFinancialAccount
    {
        [XmlElement(ElementName = "ID", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1ID ID { get; set; }

        /// <summary>
        /// PaymentInstructionID is plain text, while the account's own ID uses the SvefakturaV1ID
        /// type.
        /// </summary>
        [XmlElement(ElementName = "PaymentInstructionID", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public string PaymentInstructionID { get; set; }

        [XmlElement(ElementName = "FinancialInstitutionBranch", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1FinancialInstitutionBranch FinancialInstitutionBranch { get; set; }
    }

    [XmlRoot(ElementName = "PaymentMeans", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1PaymentMeans
    {
        [XmlElement(ElementName = "PaymentMeansTypeCode", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public string PaymentMeansTypeCode { get; set; }

        /// <summary>
        /// DuePaymentDate is not parsed, so any date text is accepted and returned as written.
        /// </summary>
        [XmlElement(ElementName = "DuePaymentDate", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public string DuePaymentDate { get; set; }

        [XmlElement(ElementName = "PayeeFinancialAccount", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1PayeeFinancialAccount PayeeFinancialAccount { get; set; }
    }
}
