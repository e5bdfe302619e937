/*
 * Envelope header of an Epix message: sender, receiver and send time, all kept as unparsed
 * strings.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Epix
{
    [XmlRoot(ElementName = "GenericHeader")]
    public class GenericHeader
    {
        [XmlElement(ElementName = "SenderId")]
        public string SenderId { get; set; }

        [XmlElement(ElementName = "ReceiverId")]
        public string ReceiverId { get; set; }

        [XmlElement(ElementName = "SendDateTime")]
        public string SendDateTime { get; set; }
    }
}
