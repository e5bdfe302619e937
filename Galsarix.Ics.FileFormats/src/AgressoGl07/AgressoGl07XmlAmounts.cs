/*
 * Maps the Amounts element; its two decimals are value types, so the serializer always writes
 * both, as 0 when unset, and a missing element reads back as 0.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.AgressoGl07
{
    [XmlRoot(ElementName = "Amounts", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
    public class AgressoGl07XmlAmounts
    {
        [XmlElement(ElementName = "Amount", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public decimal Amount { get; set; }

        [XmlElement(ElementName = "CurrAmount", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public decimal CurrAmount { get; set; }
    }
}
