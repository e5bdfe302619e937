using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Cordel
{
    /// <summary>
    /// Invoice notes.
    /// </summary>
    public class Cordel20Note
    {
        /// <summary>
        /// Rich text formatted invoice notes.
        /// </summary>
        [XmlElement("NotatRtf")]
        public string NotatRtf { get; set; }

        /// <summary>
        /// Plain text invoice notes.
        /// </summary>
        [XmlElement("NotatPlaintekst")]
        public string NotatPlaintekst { get; set; }
    }
}
