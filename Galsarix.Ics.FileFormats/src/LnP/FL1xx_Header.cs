/*
 * Holds the header shared by the FL110, FL120 and FL130 roots: date, message ID, interface code,
 * company and plant, all kept as unparsed strings.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.LnP
{
    public class FL1xx_Header
    {
        [XmlElement(ElementName = "Date")]
        public string Date { get; set; }

        [XmlElement(ElementName = "MsgID")]
        public string MsgID { get; set; }

        [XmlElement(ElementName = "IntfCode")]
        public string IntfCode { get; set; }

        [XmlElement(ElementName = "CompanyID")]
        public string CompanyID { get; set; }

        [XmlElement(ElementName = "PlantID")]
        public string PlantID { get; set; }
    }
}
