/*
 * Root type read from a miResult XML document. It names the program and transaction, lists column
 * metadata as Field items under one wrapping element, and holds each returned row as an MIRecord
 * element.
 */
using System;
using System.Xml.Serialization;

namespace Galsarix.Ics.Client.Api.InforM3 {
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://lawson.com/m3/miaccess")]
    [XmlRoot(ElementName = "miResult", Namespace = "http://lawson.com/m3/miaccess", IsNullable = false)]
    public class InforM3Result {
        public string Program { get; set; }

        public string Transaction { get; set; }

        [XmlArrayItem("Field", IsNullable = false)]
        public InforM3ResultMetadata[] Metadata { get; set; }

        [XmlElement("MIRecord")]
        public InforM3Record[] Records { get; set; }
    }
}
