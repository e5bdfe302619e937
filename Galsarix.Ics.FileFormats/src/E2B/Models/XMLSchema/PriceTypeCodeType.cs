using System.CodeDom.Compiler;
using System;
using System.Xml.Serialization;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    /// <comment>Code specifying whether a Price is determined as a Net Price or Gross Price.</comment>
    [Serializable]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [XmlType("PriceTypeCodeType", Namespace = "http://www.e2b.no/XMLSchema")]
    public enum PriceTypeCodeType
    {
        AAA,
        AAB,
    }
}
