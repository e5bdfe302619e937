/*
 * Holds one named string value for XML serialization. A record's NameValue array carries these as
 * repeated elements. Both strings are plain fields with no checks.
 */
using System;
using System.Xml.Serialization;

namespace Galsarix.Ics.Client.Api.InforM3 {
    [Serializable]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://lawson.com/m3/miaccess")]
    public class InforM3NameValuePair {
        private string _nameField;

        private string _valueField;

        public string Name {
            get { return this._nameField; }
            set { this._nameField = value; }
        }

        public string Value {
            get { return this._valueField; }
            set { this._valueField = value; }
        }
    }
}
