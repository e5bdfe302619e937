using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml;
using System.ComponentModel.DataAnnotations;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
[Serializable()]
[DesignerCategory("code")]
[XmlType("SummaryType", Namespace="http://www.e2b.no/XMLSchema")]
[DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
[Description("Sub-type - Basic Summary-information")]
public class SummaryType: IInvoiceSummaryGroup
{
    
    /// <summary>
    /// Free freight-bill text.
    /// </summary>
    [XmlElement("FreeText")]
    public Collection<string> FreeText
    {
        get => this._freeText;
        set => this._freeText = value;
    }

    [XmlIgnore]
    public bool FreeTextSpecified => this.FreeText != null && this.FreeText.Count > 0;
    
    /// <summary>
    /// Invoice totals, total sum of all invoice-rows (cargo charges) excl. VAT + total VAT + total sum incl. VAT.
    /// </summary>
    [Required]
    [XmlElement("InvoiceTotals")]
    public InvoiceTotalsType InvoiceTotals { get; set; }
    
    /// <summary>
    /// Invoice VAT specification, breakdown of the invoice totals in different VAT-categories.
    /// </summary>
    [XmlElement("VatTotalsInfo")]
    public Collection<VatTotInfoType> VatTotalsInfo
    {
        get => this._vatTotalsInfo;
        set => this._vatTotalsInfo = value;
    }

    [XmlIgnore]
    public bool VatTotalsInfoSpecified => this.VatTotalsInfo != null && this.VatTotalsInfo.Count > 0;
    
    /// <summary>
    /// Invoice TAX-group specification, breakdown of the invoice totals in different TAX-categories.
    /// </summary>
    [XmlElement("TaxTotalsInfo")]
    public Collection<TaxTotalsInfoType> TaxTotalsInfo
    {
        get => this._taxTotalsInfo;
        set => this._taxTotalsInfo = value;
    }

    [XmlIgnore]
    public bool TaxTotalsInfoSpecified => this.TaxTotalsInfo != null && this.TaxTotalsInfo.Count > 0;
    
    /// <summary>
    /// Invoice DISCOUNT-breakdown, breakdown of the invoice DISCOUNT in different vat- and tax-groups.
    /// </summary>
    [XmlElement("DiscountTotals")]
    public Collection<DiscountChargesAndTaxType> DiscountTotals
    {
        get => this._discountTotals;
        set => this._discountTotals = value;
    }

    [XmlIgnore]
    public bool DiscountTotalsSpecified => this.DiscountTotals != null && this.DiscountTotals.Count > 0;
    
    /// <summary>
    /// Invoice CHARGES-breakdown, breakdown of the invoice CHARGES in different vat- and tax-groups.
    /// </summary>
    [XmlElement("ChargesTotals")]
    public Collection<DiscountChargesAndTaxType> ChargesTotals
    {
        get => this._chargesTotals;
        set => this._chargesTotals = value;
    }

    [XmlIgnore]
    public bool ChargesTotalsSpecified => this.ChargesTotals != null && this.ChargesTotals.Count > 0;
    
    /// <summary>
    /// Other
    /// </summary>
    [XmlElement("ActualPayment")]
    public ActualPaymentType ActualPayment { get; set; }
    
    [XmlIgnore]
    private Collection<string> _freeText;
    
    [XmlIgnore]
    private Collection<VatTotInfoType> _vatTotalsInfo;
    
    [XmlIgnore]
    private Collection<TaxTotalsInfoType> _taxTotalsInfo;
    
    [XmlIgnore]
    private Collection<DiscountChargesAndTaxType> _discountTotals;
    
    [XmlIgnore]
    private Collection<DiscountChargesAndTaxType> _chargesTotals;
}
}
