/*
 * Maps the FinancialInstitution element in the Svefaktura aggregate-components namespace for
 * XmlSerializer, holding only its ID text.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "FinancialInstitution", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1FinancialInstitution
    {
        [XmlElement(ElementName = "ID", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public string ID { get; set; }
    }
}
