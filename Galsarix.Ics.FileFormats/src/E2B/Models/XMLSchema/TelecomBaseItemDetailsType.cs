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
[XmlType("TelecomBaseItemDetailsType", Namespace="http://www.e2b.no/XMLSchema")]
[DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
[Description("SubType - Details")]
public class TelecomBaseItemDetailsType
{
    
    /// <summary>
    /// Telephone no.
    /// </summary>
    [XmlElement("ID")]
    public string ID { get; set; }

    /// <summary>
    /// Name (ex.: The user's name or heading)
    /// </summary>
    [Required]
    [XmlElement("Name")]
    public string Name { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("Start", DataType="date")]
    public DateTime StartValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool StartValueSpecified { get; set; }

    [XmlIgnore]
    public DateTime? Start
    {
        get => StartValueSpecified ? this.StartValue : (DateTime?)null;
        set
        {
            this.StartValue = value.GetValueOrDefault();
            this.StartValueSpecified = value.HasValue;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("End", DataType="date")]
    public DateTime EndValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool EndValueSpecified { get; set; }

    [XmlIgnore]
    public DateTime? End
    {
        get => EndValueSpecified ? this.EndValue : (DateTime?)null;
        set
        {
            this.EndValue = value.GetValueOrDefault();
            this.EndValueSpecified = value.HasValue;
        }
    }
    
    /// <summary>
    /// Duration e.g. call duration in minutes/seconds.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("Dur")]
    public decimal DurValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool DurValueSpecified { get; set; }

    [XmlIgnore]
    public decimal? Dur
    {
        get => DurValueSpecified ? this.DurValue : (decimal?)null;
        set
        {
            this.DurValue = value.GetValueOrDefault();
            this.DurValueSpecified = value.HasValue;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("Qty")]
    public decimal QtyValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool QtyValueSpecified { get; set; }

    [XmlIgnore]
    public decimal? Qty
    {
        get => QtyValueSpecified ? this.QtyValue : (decimal?)null;
        set
        {
            this.QtyValue = value.GetValueOrDefault();
            this.QtyValueSpecified = value.HasValue;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("Vol")]
    public decimal VolValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool VolValueSpecified { get; set; }

    [XmlIgnore]
    public decimal? Vol
    {
        get => VolValueSpecified ? this.VolValue : (decimal?)null;
        set
        {
            this.VolValue = value.GetValueOrDefault();
            this.VolValueSpecified = value.HasValue;
        }
    }

    [XmlElement("VolUnit")]
    public string VolUnit { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("VatPercent")]
    public decimal VatPercentValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool VatPercentValueSpecified { get; set; }

    [XmlIgnore]
    public decimal? VatPercent
    {
        get => VatPercentValueSpecified ? this.VatPercentValue : (decimal?)null;
        set
        {
            this.VatPercentValue = value.GetValueOrDefault();
            this.VatPercentValueSpecified = value.HasValue;
        }
    }
    
    /// <summary>
    /// The base amount for Value-Added-Tax
    /// </summary>
    [Required]
    [XmlElement("VatBaseAmount")]
    public decimal VatBaseAmount { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("VatAmount")]
    public decimal VatAmountValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool VatAmountValueSpecified { get; set; }

    [XmlIgnore]
    public decimal? VatAmount
    {
        get => VatAmountValueSpecified ? this.VatAmountValue : (decimal?)null;
        set
        {
            this.VatAmountValue = value.GetValueOrDefault();
            this.VatAmountValueSpecified = value.HasValue;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("GrossAmount")]
    public decimal GrossAmountValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool GrossAmountValueSpecified { get; set; }

    [XmlIgnore]
    public decimal? GrossAmount
    {
        get => GrossAmountValueSpecified ? this.GrossAmountValue : (decimal?)null;
        set
        {
            this.GrossAmountValue = value.GetValueOrDefault();
            this.GrossAmountValueSpecified = value.HasValue;
        }
    }
    
    [XmlElement("Ref")]
    public Collection<RefWithCodeType> Ref
    {
        get => this._ref;
        set => this._ref = value;
    }

    [XmlIgnore]
    public bool RefSpecified => this.Ref != null && this.Ref.Count > 0;
    
    [XmlElement("PostingInformation")]
    public string PostingInformation { get; set; }
    
    [XmlElement("PostingDetails")]
    public Collection<PostingDetailsType> PostingDetails
    {
        get => this._postingDetails;
        set => this._postingDetails = value;
    }

    [XmlIgnore]
    public bool PostingDetailsSpecified => this.PostingDetails != null && this.PostingDetails.Count > 0;
    
    [XmlElement("Details")]
    public Collection<TelecomBaseItemDetailsType> Details
    {
        get => this._details;
        set => this._details = value;
    }

    [XmlIgnore]
    public bool DetailsSpecified => this.Details != null && this.Details.Count > 0;
    
    [XmlElement("Itemisation")]
    public Collection<ItemisationType> Itemisation
    {
        get => this._itemisation;
        set => this._itemisation = value;
    }

    [XmlIgnore]
    public bool ItemisationSpecified => this.Itemisation != null && this.Itemisation.Count > 0;
    
    [XmlIgnore]
    private Collection<RefWithCodeType> _ref;
    
    [XmlIgnore]
    private Collection<PostingDetailsType> _postingDetails;
    
    [XmlIgnore]
    private Collection<TelecomBaseItemDetailsType> _details;
    
    [XmlIgnore]
    private Collection<ItemisationType> _itemisation;
}
}
