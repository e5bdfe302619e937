/*
 * XML binding for a postal address in the Norwegian financial audit file namespace. Every part,
 * including PostalCode and Country, is held as plain text.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "Address", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialAddress
    {
        [XmlElement(ElementName = "StreetName", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string StreetName { get; set; }

        [XmlElement(ElementName = "AdditionalAddressDetail", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AdditionalAddressDetail { get; set; }

        [XmlElement(ElementName = "City", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string City { get; set; }

        [XmlElement(ElementName = "PostalCode", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string PostalCode { get; set; }

        [XmlElement(ElementName = "Country", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string Country { get; set; }

        /// <summary>
        /// AddressType is free text, and no set of allowed values is checked on read or write.
        /// </summary>
        [XmlElement(ElementName = "AddressType", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public string AddressType { get; set; }
    }
}
