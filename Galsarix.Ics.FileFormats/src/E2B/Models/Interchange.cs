/*
 * XML-serialization model for the root Interchange element in the e2b.no schema namespace. It
 * wraps one Invoice and keeps the namespace and schema-location attributes, so they round-trip
 * through XmlSerializer.
 */
using System.Xml.Serialization;
using Galsarix.Ics.FileFormats.E2B.Models;

namespace Galsarix.Ics.FileFormats.E2B.Models
{
    [XmlRoot(ElementName = "Interchange", Namespace = "http://www.e2b.no/XMLSchema")]
    public class Interchange
    {
        [XmlElement(ElementName = "Invoice", Namespace = "http://www.e2b.no/XMLSchema")] 
        public Models.XMLSchema.InvoiceType Invoice { get; set; }
        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
        /// <summary>
        /// Because this attribute is placed in the xmlns namespace, it is written as an xmlns:xsi
        /// prefix declaration.
        /// </summary>
        [XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi { get; set; }

        [XmlAttribute(AttributeName = "schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string SchemaLocation { get; set; }
    }
}
