/*
 * Invoice address of an Epix customer. ToDebtor copies Name1, Street1, PostCode, City and Country
 * into the debtor address. Fax and GLN are deserialized but not copied.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Epix
{
    [XmlRoot(ElementName = "InvoiceAddress")]
    public class InvoiceAddress
    {
        [XmlElement(ElementName = "Name1")]
        public string Name1 { get; set; }

        [XmlElement(ElementName = "Street1")]
        public string Street1 { get; set; }

        [XmlElement(ElementName = "PostCode")]
        public string PostCode { get; set; }

        [XmlElement(ElementName = "City")]
        public string City { get; set; }

        [XmlElement(ElementName = "Country")]
        public string Country { get; set; }

        [XmlElement(ElementName = "Fax")]
        public string Fax { get; set; }

        [XmlElement(ElementName = "GLN")]
        public string GLN { get; set; }
    }
}
