/*
 * XML binding for file-level payment info, held in three text attributes. The reader copies
 * CreatedDate into each voucher's formatted number.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.SveaFinans.Payments
{
    [XmlRoot("betalinfo")]
    public class SveaXmlPaymentInfo
    {
        [XmlAttribute("skapaddatum")]
        public string CreatedDate { get; set; }

        [XmlAttribute("antalbet")]
        public string PaymentCount { get; set; }

        [XmlAttribute("summabet")]
        public string PaymentSum { get; set; }
    }
}
