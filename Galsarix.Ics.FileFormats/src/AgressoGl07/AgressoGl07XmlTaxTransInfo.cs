/*
 * Maps the TaxTransInfo element with all three children in the transaction namespace. BaseAmount
 * is a string, unlike the decimals in AgressoGl07XmlAmounts, so the caller chooses its number
 * format and the serializer applies none.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.AgressoGl07
{
    [XmlRoot(ElementName = "TaxTransInfo", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
    public class AgressoGl07XmlTaxTransInfo
    {
        [XmlElement(ElementName = "Account2", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string Account2 { get; set; }

        [XmlElement(ElementName = "BaseAmount", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string BaseAmount { get; set; }

        [XmlElement(ElementName = "BaseCurr", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string BaseCurr { get; set; }
    }
}
