/*
 * Maps the invoice's RequisitionistDocumentReference, a wrapper whose single aggregate-namespace
 * ID child uses the SvefakturaV1ID type.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "RequisitionistDocumentReference", Namespace = "urn:sfti:documents:BasicInvoice:1:0")]
    public class SvefakturaV1RequisitionistDocumentReference
    { 
        [XmlElement(ElementName = "ID", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1ID ID { get; set; }
    }
}
