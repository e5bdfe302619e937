namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("Main type - Basic details information in")]
    public class BaseItemDetailsType : IBaseItemDetailsGroup {
        
        private System.Collections.ObjectModel.Collection<VoucherType> _telecomDetails;
        
        private System.Collections.ObjectModel.Collection<RefWithCodeType> _additionalProductId;
        
        private System.Collections.ObjectModel.Collection<decimal> _lineItemAmount;
        
        private System.Collections.ObjectModel.Collection<decimal> _lineItemGrossAmount;
        
        private System.Collections.ObjectModel.Collection<VatInfoType> _vatInfo;
        
        private System.Collections.ObjectModel.Collection<DiscountChargesAndTaxType> _taxInfo;
        
        private System.Collections.ObjectModel.Collection<DiscountChargesAndTaxType> _discount;
        
        private System.Collections.ObjectModel.Collection<DiscountChargesAndTaxType> _charges;
        
        private System.Collections.ObjectModel.Collection<PostingDetailsType> _postingDetails;
        
        private System.Collections.ObjectModel.Collection<RefWithCodeType> _ref;
        
        private System.Collections.ObjectModel.Collection<string> _freeText;
        
        [System.Xml.Serialization.XmlElementAttribute("SubInvoice")]
        public SubInvoiceType SubInvoice {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TravelDetails")]
        public BookInfoType TravelDetails {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlArrayAttribute("TelecomDetails")]
        [System.Xml.Serialization.XmlArrayItemAttribute("Voucher", Namespace="http://www.e2b.no/XMLSchema")]
        public System.Collections.ObjectModel.Collection<VoucherType> TelecomDetails {
            get {
                return this._telecomDetails;
            }
            set {
                this._telecomDetails = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TelecomDetailsSpecified {
            get {
                return TelecomDetails != null && TelecomDetails.Count != 0;        }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CarrierDetails")]
        public CarrierDetailsType CarrierDetails {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TransportDetails")]
        public TransportDetailsType TransportDetails {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LineItemNum")]
        public string LineItemNum {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Level")]
        public string Level {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SuppliersProductId")]
        public string SuppliersProductId {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Description")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string Description {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BuyersProductId")]
        public string BuyersProductId {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("AdditionalProductId")]
        public System.Collections.ObjectModel.Collection<RefWithCodeType> AdditionalProductId {
            get {
                return this._additionalProductId;
            }
            set {
                this._additionalProductId = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AdditionalProductIdSpecified {
            get {
                return AdditionalProductId != null && AdditionalProductId.Count != 0;        }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UnitPrice")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal UnitPriceValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool UnitPriceValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? UnitPrice {
            get {
                if ((UnitPriceValueSpecified == true)) {
                    return UnitPriceValue;
                }
                else {
                    return new decimal?();
                }
            }
            set {
                UnitPriceValue = value.GetValueOrDefault();
                if (value.HasValue) {
                    UnitPriceValueSpecified = true;
                }
                else {
                    UnitPriceValueSpecified = false;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PriceDenomination")]
        public string PriceDenomination {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PriceType")]
        public PriceTypeType PriceType {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PerQuantity")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal PerQuantityValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool PerQuantityValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? PerQuantity {
            get {
                if ((PerQuantityValueSpecified == true)) {
                    return PerQuantityValue;
                }
                else {
                    return new decimal?();
                }
            }
            set {
                PerQuantityValue = value.GetValueOrDefault();
                if (value.HasValue) {
                    PerQuantityValueSpecified = true;
                }
                else {
                    PerQuantityValueSpecified = false;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LineItemPreDiscountAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal LineItemPreDiscountAmountValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool LineItemPreDiscountAmountValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? LineItemPreDiscountAmount {
            get {
                if ((LineItemPreDiscountAmountValueSpecified == true)) {
                    return LineItemPreDiscountAmountValue;
                }
                else {
                    return new decimal?();
                }
            }
            set {
                LineItemPreDiscountAmountValue = value.GetValueOrDefault();
                if (value.HasValue) {
                    LineItemPreDiscountAmountValueSpecified = true;
                }
                else {
                    LineItemPreDiscountAmountValueSpecified = false;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PrePaidAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal PrePaidAmountValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool PrePaidAmountValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? PrePaidAmount {
            get {
                if ((PrePaidAmountValueSpecified == true)) {
                    return PrePaidAmountValue;
                }
                else {
                    return new decimal?();
                }
            }
            set {
                PrePaidAmountValue = value.GetValueOrDefault();
                if (value.HasValue) {
                    PrePaidAmountValueSpecified = true;
                }
                else {
                    PrePaidAmountValueSpecified = false;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CommissionAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal CommissionAmountValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool CommissionAmountValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? CommissionAmount {
            get {
                if ((CommissionAmountValueSpecified == true)) {
                    return CommissionAmountValue;
                }
                else {
                    return new decimal?();
                }
            }
            set {
                CommissionAmountValue = value.GetValueOrDefault();
                if (value.HasValue) {
                    CommissionAmountValueSpecified = true;
                }
                else {
                    CommissionAmountValueSpecified = false;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LineItemAmount")]
        public System.Collections.ObjectModel.Collection<decimal> LineItemAmount {
            get {
                return this._lineItemAmount;
            }
            set {
                this._lineItemAmount = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LineItemAmountSpecified {
            get {
                return LineItemAmount != null && LineItemAmount.Count != 0;        }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LineItemGrossAmount")]
        public System.Collections.ObjectModel.Collection<decimal> LineItemGrossAmount {
            get {
                return this._lineItemGrossAmount;
            }
            set {
                this._lineItemGrossAmount = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LineItemGrossAmountSpecified {
            get {
                return LineItemGrossAmount != null && LineItemGrossAmount.Count != 0;        }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("QuantityInvoiced")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal QuantityInvoicedValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool QuantityInvoicedValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? QuantityInvoiced {
            get {
                if ((QuantityInvoicedValueSpecified == true)) {
                    return QuantityInvoicedValue;
                }
                else {
                    return new decimal?();
                }
            }
            set {
                QuantityInvoicedValue = value.GetValueOrDefault();
                if (value.HasValue) {
                    QuantityInvoicedValueSpecified = true;
                }
                else {
                    QuantityInvoicedValueSpecified = false;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UnitOfMeasure")]
        public string UnitOfMeasure {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ExchangeInformation")]
        public ExchangeInfoType ExchangeInformation {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("OrderInformation")]
        public OrderAndDeliveryInfoType OrderInformation {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DeliveryInformation")]
        public OrderAndDeliveryInfoType DeliveryInformation {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SuppliersOrderInformation")]
        public OrderAndDeliveryInfoType SuppliersOrderInformation {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("VatInfo")]
        public System.Collections.ObjectModel.Collection<VatInfoType> VatInfo {
            get {
                return this._vatInfo;
            }
            set {
                this._vatInfo = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VatInfoSpecified {
            get {
                return VatInfo != null && VatInfo.Count != 0;        }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TaxInfo")]
        public System.Collections.ObjectModel.Collection<DiscountChargesAndTaxType> TaxInfo {
            get {
                return this._taxInfo;
            }
            set {
                this._taxInfo = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TaxInfoSpecified {
            get {
                return TaxInfo != null && TaxInfo.Count != 0;        }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Discount")]
        public System.Collections.ObjectModel.Collection<DiscountChargesAndTaxType> Discount {
            get {
                return this._discount;
            }
            set {
                this._discount = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountSpecified {
            get {
                return Discount != null && Discount.Count != 0;        }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Charges")]
        public System.Collections.ObjectModel.Collection<DiscountChargesAndTaxType> Charges {
            get {
                return this._charges;
            }
            set {
                this._charges = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChargesSpecified {
            get {
                return Charges != null && Charges.Count != 0;        }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Invoicee")]
        public PartyType Invoicee {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Licencee")]
        public PartyType Licencee {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Duration")]
        public MeasureType Duration {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("StartDate", DataType="date", IsNullable=true)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.Nullable<System.DateTime> StartDateValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool StartDateValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> StartDate {
            get {
                if ((StartDateValueSpecified == true)) {
                    return StartDateValue;
                }
                else {
                    return new System.Nullable<System.DateTime>();
                }
            }
            set {
                StartDateValue = value.GetValueOrDefault();
                if (value.HasValue) {
                    StartDateValueSpecified = true;
                }
                else {
                    StartDateValueSpecified = false;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EndDate", DataType="date", IsNullable=true)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.Nullable<System.DateTime> EndDateValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool EndDateValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> EndDate {
            get {
                if ((EndDateValueSpecified == true)) {
                    return EndDateValue;
                }
                else {
                    return new System.Nullable<System.DateTime>();
                }
            }
            set {
                EndDateValue = value.GetValueOrDefault();
                if (value.HasValue) {
                    EndDateValueSpecified = true;
                }
                else {
                    EndDateValueSpecified = false;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SpecialCond")]
        public string SpecialCond {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PostingInformation")]
        public string PostingInformation {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PostingDetails")]
        public System.Collections.ObjectModel.Collection<PostingDetailsType> PostingDetails {
            get {
                return this._postingDetails;
            }
            set {
                this._postingDetails = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PostingDetailsSpecified {
            get {
                return PostingDetails != null && PostingDetails.Count != 0;        }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Ref")]
        public System.Collections.ObjectModel.Collection<RefWithCodeType> Ref {
            get {
                return this._ref;
            }
            set {
                this._ref = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RefSpecified {
            get {
                return Ref != null && Ref.Count != 0;        }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FreeText")]
        public System.Collections.ObjectModel.Collection<string> FreeText {
            get {
                return this._freeText;
            }
            set {
                this._freeText = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FreeTextSpecified {
            get {
                return FreeText != null && FreeText.Count != 0;        }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CardDetailsInformation")]
        public CardDetailsInfoType CardDetailsInformation {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("InsuranceDetails")]
        public InsuranceDetailsType InsuranceDetails {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EnergyDetails")]
        public EnergyDetailsType EnergyDetails {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BuildingDetails")]
        public BuildingDetailsType BuildingDetails {
            get;
            set;
        }
    }
}
