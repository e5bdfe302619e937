/*
 * Maps the OriginalIncomingFormat element as unparsed text in Text, together with the element's
 * default-namespace declaration.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "OriginalIncomingFormat", Namespace = "InExchange:Svefaktura:1:0")]
    public class SvefakturaV1OriginalIncomingFormat
    { 
        [XmlAttribute(AttributeName= "xmlns")]
        public string Xmlns { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
