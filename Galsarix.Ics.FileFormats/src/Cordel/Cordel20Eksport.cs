using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Cordel
{
    /// <summary>
    /// Represents an export from Cordel.
    /// </summary>
    [XmlRoot("Eksport")]
    public class Cordel20Eksport
    {
        /// <summary>
        /// Gets or sets the list of invoices.
        /// </summary>
        [XmlElement("FakturaListe")]
        public Cordel20FakturaListe FakturaListe { get; set; }

        /// <summary>
        /// Gets or sets the list of payments.
        /// </summary>
        [XmlElement("BetalingsListe")]
        public Cordel20BetalingsListe BetalingsListe { get; set; }
    }
}
