/*
 * Maps PaymentTerms as one free-text Note from the UBL basic-component namespace; if that Note
 * element is absent, the property stays null.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "PaymentTerms", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1PaymentTerms
    { 
        [XmlElement(ElementName = "Note", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public string Note { get; set; }
    }
}
