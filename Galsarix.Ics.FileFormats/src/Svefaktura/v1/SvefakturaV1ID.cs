/*
 * Maps an ID element for XmlSerializer: its text content goes to Text, and its scheme and agency
 * identifiers travel as unqualified attributes.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "ID", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1ID
    {
        /// <summary>
        /// XmlSerializer omits each of these attributes when its property is null, so all three are
        /// optional in the output.
        /// </summary>
        [XmlAttribute(AttributeName = "identificationSchemeID")]
        public string IdentificationSchemeID { get; set; }
        [XmlAttribute(AttributeName = "identificationSchemeAgencyName")]
        public string IdentificationSchemeAgencyName { get; set; }
        [XmlText]
        public string Text { get; set; }
        [XmlAttribute(AttributeName = "identificationSchemeAgencyID")]
        public string IdentificationSchemeAgencyID { get; set; }
    }
}
