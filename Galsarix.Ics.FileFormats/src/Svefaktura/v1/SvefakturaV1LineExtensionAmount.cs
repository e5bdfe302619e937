/*
 * Maps the net and tax-inclusive line amounts, each a currency attribute beside the amount text;
 * for example, amountCurrencyID="SEK" with text "1250.00" gives AmountCurrencyID "SEK" and Text
 * "1250.00".
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "LineExtensionAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
    public class SvefakturaV1LineExtensionAmount
    { 
        [XmlAttribute(AttributeName= "amountCurrencyID")]
        public string AmountCurrencyID { get; set; }

        [XmlText]
        public string Text { get; set; }
    }

    [XmlRoot(ElementName = "LineExtensionAmountInclTax", Namespace = "InExchange:Svefaktura:1:0")]
    public class SvefakturaV1LineExtensionAmountInclTax
    { 
        [XmlAttribute(AttributeName= "amountCurrencyID")]
        public string AmountCurrencyID { get; set; }

        /// <summary>
        /// Only the tax-inclusive variant also binds an xmlns attribute, the default namespace
        /// declared on that element.
        /// </summary>
        [XmlAttribute(AttributeName= "xmlns")]
        public string Xmlns { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
