/*
 * Maps a Card element of the TapNet invoice XML namespace for XmlSerializer. Customer part, card
 * part, display text and description are child elements in that namespace. ID is read from and
 * written to an attribute with no namespace, so it stays unqualified in the XML.
 */
namespace Galsarix.Ics.FileFormats.TapNet
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Card", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
    public class TapNetCard
    {
        [System.Xml.Serialization.XmlElement(ElementName = "CustomerPart", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
        public string CustomerPart { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "CardPart", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
        public string CardPart { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "DisplayText", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
        public string DisplayText { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Description", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
        public string Description { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }
    }
}
