/*
 * Maps an item's Name element from the non-UBL namespace, binding its default-namespace
 * declaration to Xmlns and its character content to Text.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "Name", Namespace = "InExchange:Svefaktura:1:0")]
    public class SvefakturaV1Name
    { 
        [XmlAttribute(AttributeName= "xmlns")]
        public string Xmlns { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
