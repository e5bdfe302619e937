/*
 * Maps a TaxScheme, shared by TaxCategory and PartyTaxScheme, with a plain ID and an ExtendedID
 * from the non-UBL namespace.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "TaxScheme", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1TaxScheme
    { 
        [XmlElement(ElementName = "ID", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public string ID { get; set; }

        [XmlElement(ElementName = "ExtendedID", Namespace = "InExchange:Svefaktura:1:0")]
        public SvefakturaV1ExtendedID ExtendedID { get; set; }
    }
}
