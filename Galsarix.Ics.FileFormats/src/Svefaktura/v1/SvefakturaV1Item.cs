/*
 * Maps the Item element of an invoice line: a free-text description, the seller's item identifier,
 * a name from the non-UBL namespace, the item's tax category and its base price. Any of these
 * child elements that is absent leaves its property null.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "Item", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1Item
    { 
        [XmlElement(ElementName = "Description", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public string Description { get; set; }

        [XmlElement(ElementName = "SellersItemIdentification", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1ID SellersItemIdentification { get; set; }

        /// <summary>
        /// Name is a wrapper type with text content, not a plain string like Description.
        /// </summary>
        [XmlElement(ElementName = "Name", Namespace = "InExchange:Svefaktura:1:0")]
        public SvefakturaV1Name Name { get; set; }
    
        [XmlElement(ElementName = "TaxCategory", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1TaxCategory TaxCategory { get; set; }

        [XmlElement(ElementName = "BasePrice", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1BasePrice BasePrice { get; set; }
    }
}
