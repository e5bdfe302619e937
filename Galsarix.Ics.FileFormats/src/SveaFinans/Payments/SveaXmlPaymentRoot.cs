/*
 * Root XML binding for the payment file. Either child is null when its element is absent, and the
 * reader checks this for Creditor.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.SveaFinans.Payments
{
    [XmlRoot("betalfile")]
    public class SveaXmlPaymentRoot
    {
        [XmlElement("betalinfo")]
        public SveaXmlPaymentInfo PaymentInfo { get; set; }

        [XmlElement("uppdragsgivare")]
        public SveaXmlPaymentCreditor Creditor { get; set; }
    }
}
