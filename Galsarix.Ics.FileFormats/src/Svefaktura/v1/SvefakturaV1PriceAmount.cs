/*
 * Maps a PriceAmount element: the amountCurrencyID attribute goes to AmountCurrencyID and the
 * unparsed price text goes to Text.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "PriceAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
    public class SvefakturaV1PriceAmount
    { 
        [XmlAttribute(AttributeName= "amountCurrencyID")]
        public string AmountCurrencyID { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
