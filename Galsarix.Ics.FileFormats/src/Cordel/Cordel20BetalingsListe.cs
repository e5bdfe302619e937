using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Cordel
{
    /// <summary>
    /// Represents a list of payments from Cordel.
    /// </summary>
    [XmlRoot("BetalingsListe")]
    public class Cordel20BetalingsListe
    {
        /// <summary>
        /// Gets or sets the payments.
        /// </summary>
        [XmlElement("Betaling")]
        public List<Cordel20Betaling> Betalinger { get; set; }
    }
}
