/*
 * Maps a Party block, as wrapped by SellerParty, covering the endpoint, identifications, name,
 * address, tax registrations and contact. Each member matches one child element by name and
 * namespace and stays null when that child is absent.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "Party", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1Party
    {
        /// <summary>
        /// EndpointID is taken from the non-UBL namespace, unlike the other members, which use the
        /// aggregate namespace.
        /// </summary>
        [XmlElement(ElementName = "EndpointID", Namespace = "InExchange:Svefaktura:1:0")]
        public SvefakturaV1EndpointID EndpointID { get; set; }

        /// <summary>
        /// Repeated PartyIdentification siblings each become one list entry, so a party identified
        /// twice gets two entries in document order.
        /// </summary>
        [XmlElement(ElementName = "PartyIdentification", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public List<SvefakturaV1PartyIdentification> PartyIdentification { get; set; }

        [XmlElement(ElementName = "PartyName", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1PartyName PartyName { get; set; }

        [XmlElement(ElementName = "Address", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1Address Address { get; set; }

        /// <summary>
        /// PartyTaxScheme also repeats, giving one entry per PartyTaxScheme element.
        /// </summary>
        [XmlElement(ElementName = "PartyTaxScheme", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public List<SvefakturaV1PartyTaxScheme> PartyTaxScheme { get; set; }

        [XmlElement(ElementName = "Contact", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1Contact Contact { get; set; }
    }
}
