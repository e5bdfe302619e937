/*
 * Maps the TaxAmount element of a tax subtotal, keeping both the currency attribute and the amount
 * text as strings.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "TaxAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
    public class SvefakturaV1TaxAmount
    { 
        [XmlAttribute(AttributeName= "amountCurrencyID")]
        public string AmountCurrencyID { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
