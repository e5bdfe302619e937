using System.CodeDom.Compiler;
using System;
using System.Xml.Serialization;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [Serializable]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [XmlType("InvoiceTypeMessageVersion", Namespace = "http://www.e2b.no/XMLSchema", AnonymousType = true)]
    public enum InvoiceTypeMessageVersion
    {
        [XmlEnum("3.2")]
        Item3Period2,

        [XmlEnum("3.3")]
        Item3Period3,

        [XmlEnum("3.3.1")]
        Item3Period3Period1,

        [XmlEnum("3.4")]
        Item3Period4,

        [XmlEnum("3.4.1")]
        Item3Period4Period1,
    }
}
