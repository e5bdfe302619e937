/*
 * Base for the XML root documents, which carry a HeaderInfo element and the xsi and xsd namespace
 * declarations; the transfer types derive from it and add their own case or transaction lists.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.UnicornSolutions
{
    public abstract class InvoiceInfoBase
    {
        /// <summary>
        /// Major Release information - PDF is the example Content
        /// </summary>        
        [XmlElement(ElementName = "HeaderInfo", Order = 1)]
        public HeaderInfo HeaderInfo { get; set; }      

        [XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi { get; set; }

        [XmlAttribute(AttributeName = "xsd", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsd { get; set; }
    }
}
