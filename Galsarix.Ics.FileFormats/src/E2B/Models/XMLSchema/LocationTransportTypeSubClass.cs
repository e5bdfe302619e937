using System.CodeDom.Compiler;
using System.Xml.Serialization;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [System.Serializable]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [XmlType("LocationTransportTypeSubClass", Namespace = "http://www.e2b.no/XMLSchema", AnonymousType = true)]
    public enum LocationTransportTypeSubClass
    {
        StartLocation,
        EndLocation,
    }
}
