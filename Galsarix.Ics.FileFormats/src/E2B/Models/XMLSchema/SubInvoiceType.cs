using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml;
using System.ComponentModel.DataAnnotations;
using System.Collections.ObjectModel;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
[Serializable()]
[DesignerCategory("code")]
[XmlType("SubInvoiceType", Namespace="http://www.e2b.no/XMLSchema")]
[DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
public class SubInvoiceType
{

    /// <summary>
    /// Invoice header, header of service bill
    /// </summary>
    [Required]
    [XmlElement("Header")]
    public HeaderType Header { get; set; }

    /// <summary>
    /// Invoice rows, invoice holds several service bills
    /// </summary>
    [Required]
    [XmlElement("Details")]
    public Collection<DetailsType> Details
    {
        get => this._details;
        set => this._details = value;
    }
    
    [XmlIgnore]
    private Collection<DetailsType> _details;
}
}
