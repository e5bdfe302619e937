using System.CodeDom.Compiler;
using System;
using System.Xml.Serialization;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [Serializable]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [XmlType("TaxTreatmentCodeType", Namespace = "http://www.e2b.no/XMLSchema")]
    public enum TaxTreatmentCodeType
    {
        NIL,

        GIL,

        NLL,

        GLL,

        NON,
    }
}
