using System;
using System.Collections.Generic;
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
[XmlType("TelecomHeaderType", Namespace="http://www.e2b.no/XMLSchema")]
[DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
[Description("SubType - TelecomHeader")]
public class TelecomHeaderType
{

    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("PreviousBalance")]
    public decimal PreviousBalanceValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool PreviousBalanceValueSpecified { get; set; }

    [XmlIgnore]
    public decimal? PreviousBalance
    {
        get => PreviousBalanceValueSpecified ? this.PreviousBalanceValue : (decimal?)null;
        set
        {
            this.PreviousBalanceValue = value.GetValueOrDefault();
            this.PreviousBalanceValueSpecified = value.HasValue;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("PreviousBalanceForNextInvoice")]
    public decimal PreviousBalanceForNextInvoiceValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool PreviousBalanceForNextInvoiceValueSpecified { get; set; }

    [XmlIgnore]
    public decimal? PreviousBalanceForNextInvoice
    {
        get => PreviousBalanceForNextInvoiceValueSpecified ? this.PreviousBalanceForNextInvoiceValue : (decimal?)null;
        set
        {
            this.PreviousBalanceForNextInvoiceValue = value.GetValueOrDefault();
            this.PreviousBalanceForNextInvoiceValueSpecified = value.HasValue;
        }
    }
    
    [XmlElement("Totals")]
    public TotalsType Totals { get; set; }
    
    [XmlElement("Vat")]
    public Collection<VatType> Vat
    {
        get => this._vat;
        set => this._vat = value;
    }

    [XmlIgnore]
    public bool VatSpecified => this.Vat != null && this.Vat.Count > 0;
    
    [XmlElement("VoucherSummary")]
    public Collection<VoucherType> VoucherSummary
    {
        get => this._voucherSummary;
        set => this._voucherSummary = value;
    }

    [XmlIgnore]
    public bool VoucherSummarySpecified => this.VoucherSummary != null && this.VoucherSummary.Count > 0;
    
    [Required]
    [XmlAttribute("MessageVersion")]
    public string MessageVersion
    {
        get => this._messageVersion;
        set => this._messageVersion = value;
    }
    
    [XmlIgnore]
    private Collection<VatType> _vat;
    
    [XmlIgnore]
    private Collection<VoucherType> _voucherSummary;
    
    [XmlIgnore]
    private string _messageVersion = "1.0";
}
}
