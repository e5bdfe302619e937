using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{

[Serializable()]
[DesignerCategory("code")]
[XmlType("TaxTotalsInfoType", Namespace="http://www.e2b.no/XMLSchema")]
[DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
[Description("Sub-type - Tax-information")]
public class TaxTotalsInfoType
{
    /// <summary>
    /// Tax-code
    /// </summary>
    [XmlElement("TaxCode")]
    public string TaxCode { get; set; }

    /// <summary>
    /// Tax-description
    /// </summary>
    [XmlElement("TaxDescription")]
    public string TaxDescription { get; set; }

    /// <summary>
    /// TAX-amount
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("TaxAmount")]
    public decimal TaxAmountValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool TaxAmountValueSpecified { get; set; }

    [XmlIgnore]
    public decimal? TaxAmount
    {
        get => TaxAmountValueSpecified ? this.TaxAmountValue : (decimal?)null;
        set
        {
            this.TaxAmountValue = value.GetValueOrDefault();
            this.TaxAmountValueSpecified = value.HasValue;
        }
    }
}
}
