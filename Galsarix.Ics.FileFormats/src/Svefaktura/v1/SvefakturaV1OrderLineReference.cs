/*
 * Maps a line's OrderLineReference, which only wraps an OrderReference. The same type is used at
 * invoice level in another namespace, because the property's XmlElement namespace overrides the
 * type's XmlRoot.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "OrderLineReference", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1OrderLineReference
    { 
        [XmlElement(ElementName = "OrderReference", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1OrderReference OrderReference { get; set; }
    }
}
