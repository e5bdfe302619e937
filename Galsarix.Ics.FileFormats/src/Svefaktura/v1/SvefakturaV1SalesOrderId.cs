/*
 * Maps SalesOrderId from the non-UBL namespace as text, with the element's default-namespace
 * declaration in Xmlns.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "SalesOrderId", Namespace = "InExchange:Svefaktura:1:0")]
    public class SvefakturaV1SalesOrderId
    { 
        [XmlAttribute(AttributeName= "xmlns")]
        public string Xmlns { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
