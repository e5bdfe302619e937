/*
 * Maps one InvoiceLine of the invoice together with its quantity element, which carries the unit
 * code as an attribute and the quantity as text. A line binds its quantity, its net and
 * tax-inclusive amounts, an order line reference, delivery, item and note, each matched by element
 * name and namespace.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "InvoicedQuantity", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
    public class SvefakturaV1InvoicedQuantity
    { 
        [XmlAttribute(AttributeName= "quantityUnitCode")]
        public string QuantityUnitCode { get; set; }

        /// <summary>
        /// XmlText takes the element's character content, so for &lt;InvoicedQuantity
        /// quantityUnitCode="EA"&gt;3&lt;/InvoicedQuantity&gt; QuantityUnitCode is "EA" and Text is
        /// "3", left unparsed.
        /// </summary>
        [XmlText]
        public string Text { get; set; }
    }

    [XmlRoot(ElementName = "InvoiceLine", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1InvoiceLine
    {
        /// <summary>
        /// The line ID sits in the aggregate namespace, not the BasicInvoice namespace used by the
        /// invoice's own ID.
        /// </summary>
        [XmlElement(ElementName = "ID", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public string ID { get; set; }

        [XmlElement(ElementName = "InvoicedQuantity", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public SvefakturaV1InvoicedQuantity InvoicedQuantity { get; set; }

        [XmlElement(ElementName = "LineExtensionAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public SvefakturaV1LineExtensionAmount LineExtensionAmount { get; set; }

        /// <summary>
        /// The tax-inclusive amount uses the non-UBL namespace and its own type, unlike
        /// LineExtensionAmount.
        /// </summary>
        [XmlElement(ElementName = "LineExtensionAmountInclTax", Namespace = "InExchange:Svefaktura:1:0")]
        public SvefakturaV1LineExtensionAmountInclTax LineExtensionAmountInclTax { get; set; }

        [XmlElement(ElementName = "OrderLineReference", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1OrderLineReference OrderLineReference { get; set; }

        [XmlElement(ElementName = "Delivery", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1Delivery Delivery { get; set; }

        [XmlElement(ElementName = "Item", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1Item Item { get; set; }

        [XmlElement(ElementName = "Note", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public string Note { get; set; }
    }
}
