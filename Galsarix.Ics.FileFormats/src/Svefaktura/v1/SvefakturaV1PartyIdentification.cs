/*
 * Maps one PartyIdentification entry of a party, wrapping a single ID element of type
 * SvefakturaV1ID in the aggregate namespace.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "PartyIdentification", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1PartyIdentification
    {
        [XmlElement(ElementName = "ID", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1ID ID { get; set; }
    }
}
