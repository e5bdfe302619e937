namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using System;
    
    
    /// <summary>
    /// Main type - Header-information including Information related to Business sectors
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.Description("Main type - Header-information including Information related to Business sectors")]
    [System.Xml.Serialization.XmlTypeAttribute("InvoiceHeaderType", Namespace="http://www.e2b.no/XMLSchema")]
    public class InvoiceHeaderType : IInvoiceHeaderGroup {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<string> _attachments;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<RefWithCodeType> _ref;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<string> _freeText;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InvoiceType")]
        public string InvoiceType {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InvoiceStatus", IsNullable=true)]
        public InvoiceStatusType InvoiceStatus {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("InvoiceNumber")]
        public string InvoiceNumber {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("InvoiceDate", DataType="date")]
        [System.ComponentModel.Description("Format yyyy-mm-dd")]
        public System.DateTime InvoiceDate {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TaxTreatment", IsNullable=true)]
        public TaxTreatmentType TaxTreatment {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DiscountTreatment", IsNullable=true)]
        public DiscountTreatmentType DiscountTreatment {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("Supplier")]
        public PartyType Supplier {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InvoiceIssuer")]
        public PartyType InvoiceIssuer {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("Buyer")]
        public PartyType Buyer {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Invoicee")]
        public PartyType Invoicee {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OrderedBy")]
        public PartyType OrderedBy {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DeliveryPart")]
        public PartyType DeliveryPart {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UltimateCustomer")]
        public PartyType UltimateCustomer {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ShippedFrom")]
        public PartyType ShippedFrom {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Factoring")]
        public PartyType Factoring {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InvoiceReferences")]
        public InvoiceReferencesType InvoiceReferences {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("Payment")]
        public PaymentType Payment {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Attachments")]
        [System.ComponentModel.Description("Ref. to attachments to the Invoice i.e. images")]
        public System.Collections.ObjectModel.Collection<string> Attachments {
            get {
                return this._attachments;
            }
            set {
                this._attachments = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AttachmentsSpecified {
            get {
                return ((this.Attachments != null) 
                            && (0 != this.Attachments.Count));
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Ref")]
        public System.Collections.ObjectModel.Collection<RefWithCodeType> Ref {
            get {
                return this._ref;
            }
            set {
                this._ref = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RefSpecified {
            get {
                return ((this.Ref != null) 
                            && (0 != this.Ref.Count));
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FreeText")]
        public System.Collections.ObjectModel.Collection<string> FreeText {
            get {
                return this._freeText;
            }
            set {
                this._freeText = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FreeTextSpecified {
            get {
                return ((this.FreeText != null) 
                            && (0 != this.FreeText.Count));
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CardHeaderInformation")]
        [System.ComponentModel.Description("Additional header-information for Card Invoices")]
        public CardHeaderInfoType CardHeaderInformation {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InsuranceHeader")]
        [System.ComponentModel.Description("Additional header-information for Insurance Invoices")]
        public InsuranceHeaderType InsuranceHeader {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TelecomHeader")]
        [System.ComponentModel.Description("Additional header-information for Telecom Invoices")]
        public TelecomHeaderType TelecomHeader {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EnergyHeader")]
        [System.ComponentModel.Description("Additional header-information for Energy Invoices")]
        public EnergyHeaderType EnergyHeader {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BuildingHeader")]
        [System.ComponentModel.Description("Additional header-information for Buliding, Electro and HVAC Invoices")]
        public BuildingHeaderType BuildingHeader {
            get;
            set;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.Description("Sub-type - Invoice references")]
    [System.Xml.Serialization.XmlTypeAttribute("InvoiceReferencesType", Namespace="http://www.e2b.no/XMLSchema")]
    public class InvoiceReferencesType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BuyersOrderNumber")]
        public string BuyersOrderNumber {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BuyersOrderDate", DataType="date")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.DateTime BuyersOrderDateValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool BuyersOrderDateValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> BuyersOrderDate {
            get {
                if (this.BuyersOrderDateValueSpecified) {
                    return new System.Nullable<System.DateTime>(this.BuyersOrderDateValue);
                }
                else {
                    return new System.Nullable<System.DateTime>();
                }
            }
            set {
                this.BuyersOrderDateValue = value.GetValueOrDefault();
                this.BuyersOrderDateValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BuyersProjectCode")]
        public string BuyersProjectCode {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InvoiceNumber")]
        public string InvoiceNumber {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SuppliersOrderNumber")]
        public string SuppliersOrderNumber {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DeliveryTerms")]
        public string DeliveryTerms {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DeliveryTermsCode")]
        public string DeliveryTermsCode {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DeliveryTermsPlace")]
        public string DeliveryTermsPlace {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DeliveryNoteNum")]
        public string DeliveryNoteNum {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DeliveryDate", DataType="date")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.DateTime DeliveryDateValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool DeliveryDateValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> DeliveryDate {
            get {
                if (this.DeliveryDateValueSpecified) {
                    return new System.Nullable<System.DateTime>(this.DeliveryDateValue);
                }
                else {
                    return new System.Nullable<System.DateTime>();
                }
            }
            set {
                this.DeliveryDateValue = value.GetValueOrDefault();
                this.DeliveryDateValueSpecified = value.HasValue;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("InvoiceStatusType", Namespace="http://www.e2b.no/XMLSchema")]
    public class InvoiceStatusType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public StatusCodeType Value {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="codetext")]
        public string Codetext {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Main type - Summary-information
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.Description("Main type - Summary-information")]
    [System.Xml.Serialization.XmlTypeAttribute("InvoiceSummaryType", Namespace="http://www.e2b.no/XMLSchema")]
    public class InvoiceSummaryType : IInvoiceSummaryGroup {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<string> _freeText;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<VatTotInfoType> _vatTotalsInfo;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<TaxTotalsInfoType> _taxTotalsInfo;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<DiscountChargesAndTaxType> _discountTotals;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<DiscountChargesAndTaxType> _chargesTotals;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FreeText")]
        public System.Collections.ObjectModel.Collection<string> FreeText {
            get {
                return this._freeText;
            }
            set {
                this._freeText = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FreeTextSpecified {
            get {
                return ((this.FreeText != null) 
                            && (0 != this.FreeText.Count));
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("InvoiceTotals")]
        public InvoiceTotalsType InvoiceTotals {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VatTotalsInfo")]
        public System.Collections.ObjectModel.Collection<VatTotInfoType> VatTotalsInfo {
            get {
                return this._vatTotalsInfo;
            }
            set {
                this._vatTotalsInfo = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VatTotalsInfoSpecified {
            get {
                return ((this.VatTotalsInfo != null) 
                            && (0 != this.VatTotalsInfo.Count));
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TaxTotalsInfo")]
        public System.Collections.ObjectModel.Collection<TaxTotalsInfoType> TaxTotalsInfo {
            get {
                return this._taxTotalsInfo;
            }
            set {
                this._taxTotalsInfo = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TaxTotalsInfoSpecified {
            get {
                return ((this.TaxTotalsInfo != null) 
                            && (0 != this.TaxTotalsInfo.Count));
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DiscountTotals")]
        public System.Collections.ObjectModel.Collection<DiscountChargesAndTaxType> DiscountTotals {
            get {
                return this._discountTotals;
            }
            set {
                this._discountTotals = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountTotalsSpecified {
            get {
                return ((this.DiscountTotals != null) 
                            && (0 != this.DiscountTotals.Count));
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ChargesTotals")]
        public System.Collections.ObjectModel.Collection<DiscountChargesAndTaxType> ChargesTotals {
            get {
                return this._chargesTotals;
            }
            set {
                this._chargesTotals = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChargesTotalsSpecified {
            get {
                return ((this.ChargesTotals != null) 
                            && (0 != this.ChargesTotals.Count));
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ActualPayment")]
        public ActualPaymentType ActualPayment {
            get;
            set;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.Description("Sub-type - Invoice totals")]
    [System.Xml.Serialization.XmlTypeAttribute("InvoiceTotalsType", Namespace="http://www.e2b.no/XMLSchema")]
    public class InvoiceTotalsType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LineItemTotalsAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal LineItemTotalsAmountValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool LineItemTotalsAmountValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> LineItemTotalsAmount {
            get {
                if (this.LineItemTotalsAmountValueSpecified) {
                    return new System.Nullable<decimal>(this.LineItemTotalsAmountValue);
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.LineItemTotalsAmountValue = value.GetValueOrDefault();
                this.LineItemTotalsAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DiscountTotalsAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal DiscountTotalsAmountValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool DiscountTotalsAmountValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> DiscountTotalsAmount {
            get {
                if (this.DiscountTotalsAmountValueSpecified) {
                    return new System.Nullable<decimal>(this.DiscountTotalsAmountValue);
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.DiscountTotalsAmountValue = value.GetValueOrDefault();
                this.DiscountTotalsAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ChargesTotalsAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal ChargesTotalsAmountValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool ChargesTotalsAmountValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> ChargesTotalsAmount {
            get {
                if (this.ChargesTotalsAmountValueSpecified) {
                    return new System.Nullable<decimal>(this.ChargesTotalsAmountValue);
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.ChargesTotalsAmountValue = value.GetValueOrDefault();
                this.ChargesTotalsAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TaxTotalsAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal TaxTotalsAmountValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool TaxTotalsAmountValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> TaxTotalsAmount {
            get {
                if (this.TaxTotalsAmountValueSpecified) {
                    return new System.Nullable<decimal>(this.TaxTotalsAmountValue);
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.TaxTotalsAmountValue = value.GetValueOrDefault();
                this.TaxTotalsAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrePaidAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal PrePaidAmountValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool PrePaidAmountValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> PrePaidAmount {
            get {
                if (this.PrePaidAmountValueSpecified) {
                    return new System.Nullable<decimal>(this.PrePaidAmountValue);
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.PrePaidAmountValue = value.GetValueOrDefault();
                this.PrePaidAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CommissionAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal CommissionAmountValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool CommissionAmountValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> CommissionAmount {
            get {
                if (this.CommissionAmountValueSpecified) {
                    return new System.Nullable<decimal>(this.CommissionAmountValue);
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.CommissionAmountValue = value.GetValueOrDefault();
                this.CommissionAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("GrossAmount")]
        public decimal GrossAmount {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("VatTotalsAmount")]
        public decimal VatTotalsAmount {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("NetAmount")]
        public decimal NetAmount {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RoundingAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal RoundingAmountValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool RoundingAmountValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> RoundingAmount {
            get {
                if (this.RoundingAmountValueSpecified) {
                    return new System.Nullable<decimal>(this.RoundingAmountValue);
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.RoundingAmountValue = value.GetValueOrDefault();
                this.RoundingAmountValueSpecified = value.HasValue;
            }
        }
    }
    
    /// <summary>
    /// Main Type - Invoice information. Main structure in Invoice. Contains Header, Details and Summary-information
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.Description("Main Type - Invoice information. Main structure in Invoice. Contains Header, Details and Summary-information")]
    [System.Xml.Serialization.XmlTypeAttribute("InvoiceType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.Xml.Serialization.XmlRootAttribute("Invoice", Namespace="http://www.e2b.no/XMLSchema")]
    public class InvoiceType {
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<LineOfBusinessType> _lineOfBusiness;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<InvoiceDetailsType> _invoiceDetails;
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MessageNumber")]
        public string MessageNumber {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("MessageTimestamp", DataType="dateTime")]
        public System.DateTime MessageTimestamp {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NumberOfLines")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public long NumberOfLinesValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool NumberOfLinesValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<long> NumberOfLines {
            get {
                if (this.NumberOfLinesValueSpecified) {
                    return new System.Nullable<long>(this.NumberOfLinesValue);
                }
                else {
                    return new System.Nullable<long>();
                }
            }
            set {
                this.NumberOfLinesValue = value.GetValueOrDefault();
                this.NumberOfLinesValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InvoiceContent")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public InvoiceContentType InvoiceContentValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool InvoiceContentValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<InvoiceContentType> InvoiceContent {
            get {
                if (this.InvoiceContentValueSpecified) {
                    return new System.Nullable<InvoiceContentType>(this.InvoiceContentValue);
                }
                else {
                    return new System.Nullable<InvoiceContentType>();
                }
            }
            set {
                this.InvoiceContentValue = value.GetValueOrDefault();
                this.InvoiceContentValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LineOfBusiness")]
        public System.Collections.ObjectModel.Collection<LineOfBusinessType> LineOfBusiness {
            get {
                return this._lineOfBusiness;
            }
            set {
                this._lineOfBusiness = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LineOfBusinessSpecified {
            get {
                return ((this.LineOfBusiness != null) 
                            && (0 != this.LineOfBusiness.Count));
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("InvoiceHeader")]
        public InvoiceHeaderType InvoiceHeader {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("InvoiceDetails")]
        public System.Collections.ObjectModel.Collection<InvoiceDetailsType> InvoiceDetails {
            get {
                return this._invoiceDetails;
            }
            set {
                this._invoiceDetails = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InvoiceDiscountChargesAndTax")]
        public InvoiceDiscountChargesAndTaxType InvoiceDiscountChargesAndTax {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("InvoiceSummary")]
        public InvoiceSummaryType InvoiceSummary {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MessageOwner {
            get {
                return this._messageOwner;
            }
            set {
                this._messageOwner = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MessageType {
            get {
                return this._messageType;
            }
            set {
                this._messageType = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public InvoiceTypeMessageVersion MessageVersion {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("language")]
        [System.ComponentModel.Description("ISO 639 2-letter code")]
        public string Language {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private string _messageOwner = "e2b";
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private string _messageType = "Invoice";
    }
}
