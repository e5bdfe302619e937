/*
 * Maps the invoice-level NoteList element, whose inner Note is in the same non-UBL namespace as
 * the list itself; the element's default-namespace declaration goes into Xmlns.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "NoteList", Namespace = "InExchange:Svefaktura:1:0")]
    public class SvefakturaV1NoteList
    { 
        [XmlElement(ElementName = "Note", Namespace = "InExchange:Svefaktura:1:0")]
        public string Note { get; set; }

        [XmlAttribute(AttributeName="xmlns")]
        public string Xmlns { get; set; }
    }
}
