/*
 * Maps one result row for XML serialization. RowIndex is an unsigned 16-bit row number. The
 * NameValue children are read as repeated elements straight into the pair array, with no wrapping
 * element.
 */
using System;
using System.Xml.Serialization;

namespace Galsarix.Ics.Client.Api.InforM3 {
    [Serializable]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://lawson.com/m3/miaccess")]
    public class InforM3Record {
        private ushort _rowIndexField;

        private InforM3NameValuePair[] _nameValueField;

        public ushort RowIndex {
            get { return this._rowIndexField; }
            set { this._rowIndexField = value; }
        }

        [XmlElement("NameValue")]
        public InforM3NameValuePair[] NameValue {
            get { return this._nameValueField; }
            set { this._nameValueField = value; }
        }
    }
}
