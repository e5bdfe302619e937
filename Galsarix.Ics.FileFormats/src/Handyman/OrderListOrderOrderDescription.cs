/*
 * XmlSerializer data class for one description entry of an order: its text, its timestamp, an
 * Internal value, and the KB1, KB2, Phase and InstallationID elements that material entries also
 * carry.
 */
namespace Galsarix.Ics.FileFormats.Handyman {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OrderListOrderOrderDescription {

        [System.Xml.Serialization.XmlElementAttribute("HSDescriptionID")]
        public string HsDescriptionId {
            get;
            set;
        }

        public string Text {
            get;
            set;
        }

        /// <summary>
        /// Has no DataType, so it is read as xs:dateTime with both date and time; a missing element
        /// leaves DateTime.MinValue.
        /// </summary>
        public System.DateTime DateTime {
            get;
            set;
        }

        public string Internal {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("KB1")]
        public string Kb1 {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("KB2")]
        public string Kb2 {
            get;
            set;
        }

        public string Phase {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("InstallationID")]
        public string InstallationId {
            get;
            set;
        }
    }
}
