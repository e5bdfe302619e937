/*
 * Root of an Epix message. The header binds in the root's genericheader namespace, while the
 * customer invoice must be in its own customerinvoice namespace; otherwise the invoice stays null.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Epix
{
    [XmlRoot(ElementName = "Msg", Namespace = "http://www.noventus.se/epix1/genericheader.xsd")]
    public class Msg
    {
        [XmlElement(ElementName = "GenericHeader")]
        public GenericHeader GenericHeader { get; set; }

        [XmlElement(ElementName = "CustomerInvoice", Namespace = "http://www.noventus.se/epix1/customerinvoice.xsd")]
        public CustomerInvoice CustomerInvoice { get; set; }
    }
}
