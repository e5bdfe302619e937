using System.CodeDom.Compiler;
using System;
using System.ComponentModel;
using System.Xml.Serialization;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [Serializable]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [XmlType("InvoiceContentType", Namespace = "http://www.e2b.no/XMLSchema")]
    [Description("Lovlige verdier: K=Kostnadsfaktura V=Varefaktura T=Tjenestefaktura")]
    public enum InvoiceContentType
    {
        K,
        V,
        T,
    }
}
