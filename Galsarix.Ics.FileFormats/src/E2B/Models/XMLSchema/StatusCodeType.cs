using System.CodeDom.Compiler;
using System;
using System.Xml.Serialization;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [Serializable]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [XmlType("StatusCodeType", Namespace = "http://www.e2b.no/XMLSchema")]
    public enum StatusCodeType
    {
        [XmlEnum("9")]
        Item9,

        [XmlEnum("10")]
        Item10,

        [XmlEnum("53")]
        Item53,
    }
}
