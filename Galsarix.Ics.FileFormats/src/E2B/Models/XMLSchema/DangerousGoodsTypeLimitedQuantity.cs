using System.CodeDom.Compiler;
using System;
using System.Xml.Serialization;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [Serializable]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [XmlType("DangerousGoodsTypeLimitedQuantity", Namespace = "http://www.e2b.no/XMLSchema", AnonymousType = true)]
    public enum DangerousGoodsTypeLimitedQuantity
    {
        L,
    }
}
