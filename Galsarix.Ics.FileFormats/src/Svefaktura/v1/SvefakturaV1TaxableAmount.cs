/*
 * Maps a subtotal's TaxableAmount, the base its tax applies to, as a currency attribute plus
 * unparsed amount text.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "TaxableAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
    public class SvefakturaV1TaxableAmount
    { 
        [XmlAttribute(AttributeName= "amountCurrencyID")]
        public string AmountCurrencyID { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
