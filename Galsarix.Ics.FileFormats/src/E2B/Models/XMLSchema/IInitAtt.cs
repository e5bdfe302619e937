using System;
using System.CodeDom.Compiler;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    public interface IInitAtt
    {
        DateTime? IssueDate { get; set; }

        string IssuedBy { get; set; }

        string Language { get; set; }
    }
}
