/*
 * Maps a party's PartyName, whose only child is the UBL basic-component Name, read as plain text.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "PartyName", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1PartyName
    {
        [XmlElement(ElementName = "Name", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public string Name { get; set; }
    }
}
