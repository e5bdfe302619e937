using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Cordel
{
    /// <summary>
    /// Delivery address in Cordel 2.0 invoice.
    /// </summary>
    [XmlRoot("Adresse")]
    public class Cordel20Vareadresse
    {
        /// <summary>
        /// Address line 1.
        /// </summary>
        [XmlElement("Addresse1")]
        public string Addresse1 { get; set; }
        /// <summary>
        /// Address line 2.
        /// </summary>
        [XmlElement("Addresse2")]
        public string Addresse2 { get; set; }
        /// <summary>
        /// Zip code.
        /// </summary>
        [XmlElement("PostNummer")]
        public string PostNummer { get; set; }
        /// <summary>
        /// Zip place.
        /// </summary>
        [XmlElement("PostSted")]
        public string PostSted { get; set; }
        /// <summary>
        /// Country code.
        /// </summary>
        [XmlElement("Land")]
        public string Landskode { get; set; }
    }
}
