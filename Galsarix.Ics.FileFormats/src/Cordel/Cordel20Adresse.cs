using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Cordel
{
    /// <summary>
    /// Represents an address from Cordel.
    /// </summary>
    [XmlRoot("Adresse")]
    public class Cordel20Adresse
    {
        /// <summary>
        /// Gets or sets the first address line.
        /// </summary>
        [XmlElement("AdresseLinje1")]
        public string AdresseLinje1 { get; set; }

        /// <summary>
        /// Gets or sets the second address line.
        /// </summary>
        [XmlElement("AdresseLinje2")]
        public string AdresseLinje2 { get; set; }

        /// <summary>
        /// Gets or sets the post code.
        /// </summary>
        [XmlElement("PostNummer")]
        public string PostNummer { get; set; }

        /// <summary>
        /// Gets or sets the post town.
        /// </summary>
        [XmlElement("PostSted")]
        public string PostSted { get; set; }

        /// <summary>
        /// Gets or sets the ISO 3166-1 alpha-2 country code.
        /// </summary>
        [XmlElement("Land")]
        public string Landskode { get; set; }
    }
}
