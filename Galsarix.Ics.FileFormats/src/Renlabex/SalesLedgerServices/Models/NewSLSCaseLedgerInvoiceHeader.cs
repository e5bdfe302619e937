namespace Galsarix.Ics.FileFormats.Renlabex.SalesLedgerServices.Models {
  using System.Xml.Serialization;
  using System;
  using Galsarix.Ics.Library;
  using System.ComponentModel;
  using System.ComponentModel.DataAnnotations;
  using System.Collections.Generic;
  
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute("NewSLSCaseLedgerSetLedgerInvoiceSetInvoiceInvoiceHeader", AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute("InvoiceHeader")]
  public class NewSLSCaseLedgerInvoiceHeader {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("InvoiceRow")]
    public System.Collections.Generic.List<NewSLSCaseLedgerInvoiceRow> InvoiceRows {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("BookKeep")]
    public System.Collections.Generic.List<NewSLSCaseLedgerInvoiceHeaderBookKeep> BookKeep {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("DCInfo")]
    public NewSLSCaseLedgerInvoiceHeaderDebtCollectionInfo DebtCollectionInfo {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Fee")]
    public NewSLSCaseLedgerInvoiceHeaderFee Fee {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceHeaderType")]
    [System.ComponentModel.DataAnnotations.RequiredAttribute()]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("L|I|C|R|D|T")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
    public string InvoiceHeaderTypeValue {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("L|I|C|R|D|T")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
    public char? InvoiceHeaderType {
      get { return this.InvoiceHeaderTypeValue?[0]; }
      set { this.InvoiceHeaderTypeValue = value.HasValue ? value.Value.ToString() : null; }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceCustomerNo")]
    [System.ComponentModel.DataAnnotations.RequiredAttribute()]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(20)]
    public string InvoiceCustomerNo {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceOrderNo")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(20)]
    public string InvoiceOrderNo {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceCustomerOrderNo")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(20)]
    public string InvoiceCustomerOrderNo {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("CollectiveInvoiceNo")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(20)]
    public string CollectiveInvoiceNo {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceDate", DataType="date")]
    [System.ComponentModel.DataAnnotations.RequiredAttribute()]
    public System.DateTime InvoiceDate {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoicePaymentTerms")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long InvoicePaymentTermsValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoicePaymentTermsValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long? InvoicePaymentTerms {
      get {
        if (!this.InvoicePaymentTermsValueSpecified) return null;
        return this.InvoicePaymentTermsValue;
      }
      set {
        this.InvoicePaymentTermsValue = value.GetValueOrDefault();
        this.InvoicePaymentTermsValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceDueDate", DataType="date")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public System.DateTime InvoiceDueDateValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceDueDateValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public System.DateTime? InvoiceDueDate {
      get {
        if (!this.InvoiceDueDateValueSpecified) return null;
        return this.InvoiceDueDateValue;
      }
      set {
        this.InvoiceDueDateValue = value.GetValueOrDefault();
        this.InvoiceDueDateValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceAmount")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,16}\\.[0-9]{2,2})?")]
    public string InvoiceAmountValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceAmountValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? InvoiceAmount {
      get {
        if (!this.InvoiceAmountValueSpecified) return null;
        return this.InvoiceAmountValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.InvoiceAmountValue = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.InvoiceAmountValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceCurrency")]
    [System.ComponentModel.DataAnnotations.RequiredAttribute()]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(3)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(3)]
    public string InvoiceCurrency {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceVendorNo")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long InvoiceVendorNoValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceVendorNoValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long? InvoiceVendorNo {
      get {
        if (!this.InvoiceVendorNoValueSpecified) return null;
        return this.InvoiceVendorNoValue;
      }
      set {
        this.InvoiceVendorNoValue = value.GetValueOrDefault();
        this.InvoiceVendorNoValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceType")]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[0-9]{2}")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(2)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(2)]
    public string InvoiceType {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceTypeEDI")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(3)]
    public string InvoiceTypeEDI {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("GoodsDeliveryDate", DataType="date")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public System.DateTime GoodsDeliveryDateValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool GoodsDeliveryDateValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public System.DateTime? GoodsDeliveryDate {
      get {
        if (!this.GoodsDeliveryDateValueSpecified) return null;
        return this.GoodsDeliveryDateValue;
      }
      set {
        this.GoodsDeliveryDateValue = value.GetValueOrDefault();
        this.GoodsDeliveryDateValueSpecified = value != null;
      }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("DeliveryFee")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
    public string DeliveryFee {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("FreightCharge")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string FreightChargeValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool FreightChargeValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? FreightCharge {
      get {
        if (!this.FreightChargeValueSpecified) return null;
        return this.FreightChargeValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.FreightChargeValue = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.FreightChargeValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("VATNoSupplier")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(18)]
    public string VATNoSupplier {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("GoodsReceiverName")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string GoodsReceiverName {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("GoodsReceiverAddress1")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string GoodsReceiverAddress1 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("GoodsReceiverAddress2")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string GoodsReceiverAddress2 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("GoodsReceiverAddress3")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string GoodsReceiverAddress3 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("GoodsReceiverAddress4")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string GoodsReceiverAddress4 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("GoodsReceiverAddress5")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string GoodsReceiverAddress5 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("GoodsReceiverZipCode")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(10)]
    public string GoodsReceiverZipCode {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("GoodsReceiverCity")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(40)]
    public string GoodsReceiverCity {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("GoodsReceiverCountry")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(2)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(2)]
    public string GoodsReceiverCountry {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverName")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReceiverName {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverAddress1")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReceiverAddress1 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverAddress2")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReceiverAddress2 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverAddress3")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReceiverAddress3 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverAddress4")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReceiverAddress4 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverAddress5")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReceiverAddress5 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverZipCode")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(10)]
    public string InvoiceReceiverZipCode {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverCity")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(40)]
    public string InvoiceReceiverCity {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverCountryCode")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(2)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(2)]
    public string InvoiceReceiverCountryCode {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverPhoneNo")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
    public string InvoiceReceiverPhoneNo {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverMobilePhoneNo")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
    public string InvoiceReceiverMobilePhoneNo {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverEmailAddress")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(120)]
    public string InvoiceReceiverEmailAddress {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverOrgNo")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(18)]
    public string InvoiceReceiverOrgNo {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverVATNo")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(18)]
    public string InvoiceReceiverVATNo {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReceiverGLN")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(18)]
    public string InvoiceReceiverGLN {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText1")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText1 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText2")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText2 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText3")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText3 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText4")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText4 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText5")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText5 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText6")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText6 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText7")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText7 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText8")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText8 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText9")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText9 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText10")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText10 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText11")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText11 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText12")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText12 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText13")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText13 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText14")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText14 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText15")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText15 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText16")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText16 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText17")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText17 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText18")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText18 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText19")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText19 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText20")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText20 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText21")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText21 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceReferenceText22")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceReferenceText22 {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceCashDiscount")]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
    public string InvoiceCashDiscountValue {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool InvoiceCashDiscount {
      get { return this.InvoiceCashDiscountValue == "Y"; }
      set { this.InvoiceCashDiscountValue = value ? "Y" : null; }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceDebetNo")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(20)]
    public string InvoiceDebetNo {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("VATFoundingAmount1")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,16}\\.[0-9]{2,2})?")]
    public string VATFoundingAmount1Value {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool VATFoundingAmount1ValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? VATFoundingAmount1 {
      get {
        if (!this.VATFoundingAmount1ValueSpecified) return null;
        return this.VATFoundingAmount1Value.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.VATFoundingAmount1Value = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.VATFoundingAmount1ValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("VATFoundingAmount2")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,16}\\.[0-9]{2,2})?")]
    public string VATFoundingAmount2Value {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool VATFoundingAmount2ValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? VATFoundingAmount2 {
      get {
        if (!this.VATFoundingAmount2ValueSpecified) return null;
        return this.VATFoundingAmount2Value.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.VATFoundingAmount2Value = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.VATFoundingAmount2ValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("VATFoundingAmount3")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,16}\\.[0-9]{2,2})?")]
    public string VATFoundingAmount3Value {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool VATFoundingAmount3ValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? VATFoundingAmount3 {
      get {
        if (!this.VATFoundingAmount3ValueSpecified) return null;
        return this.VATFoundingAmount3Value.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.VATFoundingAmount3Value = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.VATFoundingAmount3ValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("VATFoundingAmount4")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,16}\\.[0-9]{2,2})?")]
    public string VATFoundingAmount4Value {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool VATFoundingAmount4ValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? VATFoundingAmount4 {
      get {
        if (!this.VATFoundingAmount4ValueSpecified) return null;
        return this.VATFoundingAmount4Value.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.VATFoundingAmount4Value = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.VATFoundingAmount4ValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceVATCode1")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long InvoiceVATCode1Value {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceVATCode1ValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long? InvoiceVATCode1 {
      get {
        if (!this.InvoiceVATCode1ValueSpecified) return null;
        return this.InvoiceVATCode1Value;
      }
      set {
        this.InvoiceVATCode1Value = value.GetValueOrDefault();
        this.InvoiceVATCode1ValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceVATCode2")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long InvoiceVATCode2Value {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceVATCode2ValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long? InvoiceVATCode2 {
      get {
        if (!this.InvoiceVATCode2ValueSpecified) return null;
        return this.InvoiceVATCode2Value;
      }
      set {
        this.InvoiceVATCode2Value = value.GetValueOrDefault();
        this.InvoiceVATCode2ValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceVATCode3")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long InvoiceVATCode3Value {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceVATCode3ValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long? InvoiceVATCode3 {
      get {
        if (!this.InvoiceVATCode3ValueSpecified) return null;
        return this.InvoiceVATCode3Value;
      }
      set {
        this.InvoiceVATCode3Value = value.GetValueOrDefault();
        this.InvoiceVATCode3ValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceVATAmount1")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,16}\\.[0-9]{2,2})?")]
    public string InvoiceVATAmount1Value {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceVATAmount1ValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? InvoiceVATAmount1 {
      get {
        if (!this.InvoiceVATAmount1ValueSpecified) return null;
        return this.InvoiceVATAmount1Value.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.InvoiceVATAmount1Value = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.InvoiceVATAmount1ValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceVATAmount2")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,16}\\.[0-9]{2,2})?")]
    public string InvoiceVATAmount2Value {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceVATAmount2ValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? InvoiceVATAmount2 {
      get {
        if (!this.InvoiceVATAmount2ValueSpecified) return null;
        return this.InvoiceVATAmount2Value.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.InvoiceVATAmount2Value = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.InvoiceVATAmount2ValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceVATAmount3")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,16}\\.[0-9]{2,2})?")]
    public string InvoiceVATAmount3Value {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceVATAmount3ValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? InvoiceVATAmount3 {
      get {
        if (!this.InvoiceVATAmount3ValueSpecified) return null;
        return this.InvoiceVATAmount3Value.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.InvoiceVATAmount3Value = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.InvoiceVATAmount3ValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceVATTotal")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,16}\\.[0-9]{2,2})?")]
    public string InvoiceVATTotalValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceVATTotalValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? InvoiceVATTotal {
      get {
        if (!this.InvoiceVATTotalValueSpecified) return null;
        return this.InvoiceVATTotalValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.InvoiceVATTotalValue = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.InvoiceVATTotalValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceVATFree")]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
    public string InvoiceVATFree {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("AmountAdjustment")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,13}\\.[0-9]{2,2})?")]
    public string AmountAdjustmentValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool AmountAdjustmentValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? AmountAdjustment {
      get {
        if (!this.AmountAdjustmentValueSpecified) return null;
        return this.AmountAdjustmentValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.AmountAdjustmentValue = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.AmountAdjustmentValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceExchangeRate")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,9}\\.[0-9]{6,6})?")]
    public string InvoiceExchangeRateValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceExchangeRateValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? InvoiceExchangeRate {
      get {
        if (!this.InvoiceExchangeRateValueSpecified) return null;
        return this.InvoiceExchangeRateValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.InvoiceExchangeRateValue = value.HasValue ? value.Value.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.InvoiceExchangeRateValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoicePrint")]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y|N")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
    public string InvoicePrint {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("EnclosureCode")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("0|1|2|9")]
    public long EnclosureCodeValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool EnclosureCodeValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long? EnclosureCode {
      get {
        if (!this.EnclosureCodeValueSpecified) return null;
        return this.EnclosureCodeValue;
      }
      set {
        this.EnclosureCodeValue = value.GetValueOrDefault();
        this.EnclosureCodeValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceAttachFileName")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
    public string InvoiceAttachFileName {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceAttachPDFCode")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
    public string InvoiceAttachPDFCode {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("ClientOCRReference")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
    public string ClientOCRReference {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("ClientOCRReference2")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
    public string ClientOCRReference2 {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("CustomerBankAccountNo")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
    public string CustomerBankAccountNo {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceDiscountPercentage")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,2}\\.[0-9]{1,1})?")]
    public string InvoiceDiscountPercentageValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceDiscountPercentageValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? InvoiceDiscountPercentage {
      get {
        if (!this.InvoiceDiscountPercentageValueSpecified) return null;
        return this.InvoiceDiscountPercentageValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.InvoiceDiscountPercentageValue = value.HasValue ? value.Value.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.InvoiceDiscountPercentageValueSpecified = value != null;
      }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceDiscountVATCode")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long InvoiceDiscountVATCodeValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceDiscountVATCodeValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long? InvoiceDiscountVATCode {
      get {
        if (!this.InvoiceDiscountVATCodeValueSpecified) return null;
        return this.InvoiceDiscountVATCodeValue;
      }
      set {
        this.InvoiceDiscountVATCodeValue = value.GetValueOrDefault();
        this.InvoiceDiscountVATCodeValueSpecified = value != null;
      }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoicePeriodFrom")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long InvoicePeriodFromValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoicePeriodFromValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long? InvoicePeriodFrom {
      get {
        if (!this.InvoicePeriodFromValueSpecified) return null;
        return this.InvoicePeriodFromValue;
      }
      set {
        this.InvoicePeriodFromValue = value.GetValueOrDefault();
        this.InvoicePeriodFromValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoicePeriodTo")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long InvoicePeriodToValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoicePeriodToValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long? InvoicePeriodTo {
      get {
        if (!this.InvoicePeriodToValueSpecified) return null;
        return this.InvoicePeriodToValue;
      }
      set {
        this.InvoicePeriodToValue = value.GetValueOrDefault();
        this.InvoicePeriodToValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceVendorReference")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
    public string InvoiceVendorReference {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceRecieverId")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
    public string InvoiceRecieverId {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceCostCentre")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(10)]
    public string InvoiceCostCentre {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceDueDateCashDiscount")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long InvoiceDueDateCashDiscountValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceDueDateCashDiscountValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long? InvoiceDueDateCashDiscount {
      get {
        if (!this.InvoiceDueDateCashDiscountValueSpecified) return null;
        return this.InvoiceDueDateCashDiscountValue;
      }
      set {
        this.InvoiceDueDateCashDiscountValue = value.GetValueOrDefault();
        this.InvoiceDueDateCashDiscountValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceAmountCashDiscount")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,16}\\.[0-9]{2,2})?")]
    public string InvoiceAmountCashDiscountValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool InvoiceAmountCashDiscountValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public decimal? InvoiceAmountCashDiscount {
      get {
        if (!this.InvoiceAmountCashDiscountValueSpecified) return null;
        return this.InvoiceAmountCashDiscountValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
      }
      set {
        this.InvoiceAmountCashDiscountValue = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
        this.InvoiceAmountCashDiscountValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("KwhYear")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long KwhYearValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool KwhYearValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long? KwhYear {
      get {
        if (!this.KwhYearValueSpecified) return null;
        return this.KwhYearValue;
      }
      set {
        this.KwhYearValue = value.GetValueOrDefault();
        this.KwhYearValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("NumberOfDays")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long NumberOfDaysValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool NumberOfDaysValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long? NumberOfDays {
      get {
        if (!this.NumberOfDaysValueSpecified) return null;
        return this.NumberOfDaysValue;
      }
      set {
        this.NumberOfDaysValue = value.GetValueOrDefault();
        this.NumberOfDaysValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("KwhInvoice")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long KwhInvoiceValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool KwhInvoiceValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public long? KwhInvoice {
      get {
        if (!this.KwhInvoiceValueSpecified) return null;
        return this.KwhInvoiceValue;
      }
      set {
        this.KwhInvoiceValue = value.GetValueOrDefault();
        this.KwhInvoiceValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("ClientsContractNo")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(20)]
    public string ClientsContractNo {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("AccountingDate", DataType="date")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public System.DateTime AccountingDateValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool AccountingDateValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public System.DateTime? AccountingDate {
      get {
        if (!this.AccountingDateValueSpecified) return null;
        return this.AccountingDateValue;
      }
      set {
        this.AccountingDateValue = value.GetValueOrDefault();
        this.AccountingDateValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("ReminderStop")]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y|N")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
    public string ReminderStop {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("DCNoticeStop")]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y|N")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
    public string DCNoticeStop {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("DCStop")]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y|N")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
    public string DCStop {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InterestStop")]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y|N")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
    public string InterestStop {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("VATCalculationDate", DataType="date")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public System.DateTime VATCalculationDateValue {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool VATCalculationDateValueSpecified {
      get;
      set;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public System.DateTime? VATCalculationDate {
      get {
        if (!this.VATCalculationDateValueSpecified) return null;
        return this.VATCalculationDateValue;
      }
      set {
        this.VATCalculationDateValue = value.GetValueOrDefault();
        this.VATCalculationDateValueSpecified = value != null;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("ProjectNumber")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(10)]
    public string ProjectNumber {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("ProjectName")]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
    public string ProjectName {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceLanguageCode")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(3)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(3)]
    public string InvoiceLanguageCode {
      get;
      set;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute("InvoiceDistributionCode")]
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("1|2|5|6|7|8")]
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
    public string InvoiceDistributionCode {
      get;
      set;
    }
  }
}
