using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
[Serializable()]
[DesignerCategory("code")]
[XmlType("TaxTreatmentType", Namespace="http://www.e2b.no/XMLSchema")]
[DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
public class TaxTreatmentType
{
    
    /// <summary>
    /// SD=Standard rated, ZR=Zero rated, EX=Exempt from tax, RC=Reverse charges
    /// </summary>
    [XmlText()]
    public TaxTreatmentCodeType Value { get; set; }

    [XmlAttribute("codetext")]
    public string Codetext { get; set; }
}
}
