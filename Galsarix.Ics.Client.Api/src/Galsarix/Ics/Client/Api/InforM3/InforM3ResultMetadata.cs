/*
 * Describes one result column for XML serialization. Name, type, length and description are read
 * from attributes rather than child elements, and the lowercase property names are the exact
 * attribute names the serializer matches.
 */
using System;
using System.Xml.Serialization;

namespace Galsarix.Ics.Client.Api.InforM3 {
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://lawson.com/m3/miaccess")]
    public class InforM3ResultMetadata {
        private string _nameField;

        private string _typeField;

        private byte _lengthField;

        private string _descriptionField;

        [XmlAttribute]
        public string name {
            get { return this._nameField; }
            set { this._nameField = value; }
        }

        [XmlAttribute]
        public string type {
            get { return this._typeField; }
            set { this._typeField = value; }
        }

        /// <summary>
        /// Held as a byte, so an attribute value outside 0 to 255 makes deserialization fail.
        /// </summary>
        [XmlAttribute]
        public byte length {
            get { return this._lengthField; }
            set { this._lengthField = value; }
        }

        [XmlAttribute]
        public string description {
            get { return this._descriptionField; }
            set { this._descriptionField = value; }
        }
    }
}
