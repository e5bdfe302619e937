/*
 * Invoice list root that the Cordel 2.0 reader falls back to when the export wrapper fails.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Cordel
{
    [XmlRoot("FakturaListe")]
    public class Cordel20FakturaListe
    {
        [XmlElement("Faktura")]
        public List<Cordel20Faktura> Fakturaer { get; set; }
    }
}
