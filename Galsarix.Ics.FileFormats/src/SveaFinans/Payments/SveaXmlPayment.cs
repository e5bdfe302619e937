/*
 * XML binding for one payment element inside the creditor element. TransactionType and Amount are
 * typed, so non-numeric text in either makes deserialization fail with InvalidOperationException.
 * Date stays text and is parsed later by the reader as yyyyMMdd.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.SveaFinans.Payments
{
    [XmlRoot("betalning")]
    public class SveaXmlPayment
    {
        [XmlElement("kundnr")]
        public string CustomerNumber { get; set; }

        [XmlElement("faktnr")]
        public string InvoiceNumber { get; set; }

        [XmlElement("bokfdat")]
        public string Date { get; set; }

        [XmlElement("transtyp")]
        public int TransactionType { get; set; }

        [XmlElement("belopp")]
        public decimal Amount { get; set; }

        [XmlElement("beloppstyp")]
        public string AmountType { get; set; }

        [XmlElement("betalstatus")]
        public string PaymentStatus { get; set; }
    }
}
