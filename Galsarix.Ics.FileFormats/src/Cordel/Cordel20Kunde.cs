using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Cordel
{
    /// <summary>
    /// Cordel customer/debtor object.
    /// </summary>
    [XmlRoot("Kunde")]
    public class Cordel20Kunde
    {
        /// <summary>
        /// Customer number.
        /// </summary>
        [XmlElement("KundeNummer")]
        public string KundeNummer { get; set; }
        /// <summary>
        /// Customer name.
        /// </summary>
        [XmlElement("Navn")]
        public string Navn { get; set; }
        /// <summary>
        /// Customer e-mail address.
        /// </summary>
        [XmlElement("Epost")]
        public string Epost { get; set; }
        /// <summary>
        /// Customer phone number.
        /// </summary>
        [XmlElement("Telefon")]
        public string Telefon { get; set; }
        /// <summary>
        /// Customer mobile phone number.
        /// </summary>
        [XmlElement("MobilTelefon")]
        public string MobilTelefon { get; set; }
        /// <summary>
        /// Factoring
        /// </summary>
        [XmlElement("Factoring")]
        public string Factoring { get; set; }
        /// <summary>
        /// Customer address object.
        /// </summary>
        [XmlElement("Adresse")]
        public Cordel20Adresse Adresse { get; set; }
    }
}
