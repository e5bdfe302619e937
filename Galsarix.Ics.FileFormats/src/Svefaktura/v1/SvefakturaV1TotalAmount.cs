/*
 * Maps the currency-tagged total amounts: SvefakturaV1TotalAmount serves every LegalTotal amount,
 * and SvefakturaV1TotalTaxAmount serves the TaxTotal's overall tax.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    /// <summary>
    /// XmlRoot only applies when this type is serialized on its own; when nested, the referring
    /// property's XmlElement name is used instead.
    /// </summary>
    [XmlRoot(ElementName = "TaxExclusiveTotalAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
    public class SvefakturaV1TotalAmount
    { 
        [XmlAttribute(AttributeName= "amountCurrencyID")]
        public string AmountCurrencyID { get; set; }

        [XmlText]
        public string Text { get; set; }
    }

    [XmlRoot(ElementName = "TotalTaxAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
    public class SvefakturaV1TotalTaxAmount
    { 
        [XmlAttribute(AttributeName = "amountCurrencyID")]
        public string AmountCurrencyID { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
