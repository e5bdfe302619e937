/*
 * XML binding for the creditor. Its number is an attribute, and its payments are repeated payment
 * elements directly inside it, with no wrapper element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.SveaFinans.Payments
{
    [XmlRoot("uppdragsgivare")]
    public class SveaXmlPaymentCreditor
    {
        [XmlAttribute("upgnr")]
        public string CreditorNumber { get; set; }

        [XmlElement("betalning")]
        public List<SveaXmlPayment> Payments { get; set; }
    }
}
