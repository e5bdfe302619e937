/*
 * Maps the invoice's TaxTotal and the subtotals inside it. TaxTotal holds one overall tax amount
 * and a list with one SvefakturaV1TaxSubTotal per TaxSubTotal element. Each subtotal pairs a
 * taxable amount and its tax amount with the category that applies.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "TaxSubTotal", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1TaxSubTotal
    { 
        [XmlElement(ElementName = "TaxableAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public SvefakturaV1TaxableAmount TaxableAmount { get; set; }

        [XmlElement(ElementName = "TaxAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public SvefakturaV1TaxAmount TaxAmount { get; set; }

        [XmlElement(ElementName = "TaxCategory", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1TaxCategory TaxCategory { get; set; }
    }

    [XmlRoot(ElementName = "TaxTotal", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1TaxTotal
    { 
        [XmlElement(ElementName = "TotalTaxAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public SvefakturaV1TotalTaxAmount TotalTaxAmount { get; set; }

        /// <summary>
        /// All values stay text, so no sum of the subtotals' TaxAmount values is compared with
        /// TotalTaxAmount.
        /// </summary>
        [XmlElement(ElementName = "TaxSubTotal", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public List<SvefakturaV1TaxSubTotal> TaxSubTotal { get; set; }
    }
}
