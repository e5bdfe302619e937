/*
 * Maps a Cistern element of the same invoice XML namespace for XmlSerializer. Name and Number are
 * namespaced child elements, and ID is an unqualified attribute.
 */
namespace Galsarix.Ics.FileFormats.TapNet
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Cistern", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
    public class TapNetCistern
    {
        [System.Xml.Serialization.XmlElement(ElementName = "Name", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Number", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
        public string Number { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }
    }
}
