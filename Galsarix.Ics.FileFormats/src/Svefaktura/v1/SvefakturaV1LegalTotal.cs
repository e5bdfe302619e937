/*
 * Maps the LegalTotal block of document-level totals, with every amount reusing
 * SvefakturaV1TotalAmount for its currency attribute and text value.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "LegalTotal", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1LegalTotal
    { 
        /// <summary>
        /// SvefakturaV1TotalAmount's XmlRoot names TaxExclusiveTotalAmount, but when the type is
        /// nested only these XmlElement names apply, so one type serves all five totals.
        /// </summary>
        [XmlElement(ElementName = "LineExtensionTotalAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public SvefakturaV1TotalAmount LineExtensionTotalAmount { get; set; }

        [XmlElement(ElementName = "LineExtensionTotalAmountInclTax", Namespace = "InExchange:Svefaktura:1:0")]
        public SvefakturaV1TotalAmount LineExtensionTotalAmountInclTax { get; set; }

        [XmlElement(ElementName = "TaxExclusiveTotalAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public SvefakturaV1TotalAmount TaxExclusiveTotalAmount { get; set; }

        [XmlElement(ElementName = "TaxInclusiveTotalAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public SvefakturaV1TotalAmount TaxInclusiveTotalAmount { get; set; }

        /// <summary>
        /// RoundOffAmount is looked up in the aggregate namespace, not the basic-component
        /// namespace used by the other four totals.
        /// </summary>
        [XmlElement(ElementName = "RoundOffAmount", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1TotalAmount RoundOffAmount { get; set; }
    }
}
