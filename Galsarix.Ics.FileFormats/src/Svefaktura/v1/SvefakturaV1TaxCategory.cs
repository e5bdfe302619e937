/*
 * Maps a TaxCategory, used by items and tax subtotals: a category ID, an ExtendedID from the
 * non-UBL namespace, the rate, the tax scheme and an exemption reason. Percent is not parsed, so
 * "25" and "25.00" are each stored exactly as written.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "TaxCategory", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1TaxCategory
    { 
        [XmlElement(ElementName = "ID", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public string ID { get; set; }

        [XmlElement(ElementName = "ExtendedID", Namespace = "InExchange:Svefaktura:1:0")]
        public SvefakturaV1ExtendedID ExtendedID { get; set; }

        [XmlElement(ElementName = "Percent", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public string Percent { get; set; }

        [XmlElement(ElementName = "TaxScheme", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1TaxScheme TaxScheme { get; set; }

        [XmlElement(ElementName = "ExemptionReason", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public string ExemptionReason { get; set; }
    }
}
