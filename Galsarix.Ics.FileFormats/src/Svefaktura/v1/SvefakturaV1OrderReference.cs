/*
 * Maps an OrderReference, which carries the buyer's order ID as text in the aggregate namespace
 * plus any default-namespace declaration on the element.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "OrderReference", Namespace = "InExchange:Svefaktura:1:0")]
    public class SvefakturaV1OrderReference
    { 
        [XmlElement(ElementName = "BuyersID", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public string BuyersID { get; set; }

        [XmlAttribute(AttributeName= "xmlns")]
        public string Xmlns { get; set; }
    }
}
