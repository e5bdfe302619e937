/*
 * Maps SellerParty, which only wraps one Party element holding the seller's identity, address and
 * tax details.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "SellerParty", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1SellerParty
    {
        [XmlElement(ElementName = "Party", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1Party Party { get; set; }
    }
}
