/*
 * Maps one tax registration of a party: the scheme it belongs to, the registered company
 * identifier and the registered legal name as text. The scheme and company ID are
 * aggregate-namespace elements, while RegistrationName is a UBL basic component.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "PartyTaxScheme", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1PartyTaxScheme
    {
        [XmlElement(ElementName = "TaxScheme", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1TaxScheme TaxScheme { get; set; }

        [XmlElement(ElementName = "CompanyID", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1CompanyID CompanyID { get; set; }

        [XmlElement(ElementName = "RegistrationName", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public string RegistrationName { get; set; }
    }
}
