using Galsarix.Ics.FileFormats.E2B.Models.XMLSchema;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.ComponentModel.DataAnnotations;
    using System.Xml;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("DetailsType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("Sub-type - Basic Details-information")]
    public partial class DetailsType : IBaseItemDetailsGroup {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private Collection<RefWithCodeType> _additionalProductId;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private Collection<decimal> _lineItemAmount;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private Collection<decimal> _lineItemGrossAmount;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<VatInfoType> _vatInfo;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<DiscountChargesAndTaxType> _taxInfo;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<DiscountChargesAndTaxType> _discount;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<DiscountChargesAndTaxType> _charges;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private Collection<PostingDetailsType> _postingDetails;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private Collection<RefWithCodeType> _ref;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private Collection<string> _freeText;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LineItemNum")]
        public string LineItemNum { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Level")]
        public string Level { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SuppliersProductId")]
        public string SuppliersProductId { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Description")]
        [Required()]
        public string Description { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BuyersProductId")]
        public string BuyersProductId { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AdditionalProductId")]
        public Collection<RefWithCodeType> AdditionalProductId {
            get {
                return _additionalProductId;
            }
            set {
                _additionalProductId = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AdditionalProductIdSpecified {
            get { return (AdditionalProductId != null) && (AdditionalProductId.Count != 0); }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UnitPrice")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal UnitPriceValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool UnitPriceValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? UnitPrice {
            get {
                if ((UnitPriceValueSpecified == true)) {
                    return UnitPriceValue;
                }
                else {
                    return null;
                }
            }
            set {
                UnitPriceValue = value.GetValueOrDefault();
                UnitPriceValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PriceDenomination")]
        public string PriceDenomination { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PriceType")]
        public PriceTypeType PriceType { get; set; }
        
        /// <summary>
        /// Per Amount
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("PerQuantity")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal PerQuantityValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool PerQuantityValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? PerQuantity {
            get {
                if ((PerQuantityValueSpecified == true)) {
                    return PerQuantityValue;
                }
                else {
                    return null;
                }
            }
            set {
                PerQuantityValue = value.GetValueOrDefault();
                PerQuantityValueSpecified = (value != null);
            }
        }
        
        /// <summary>
        /// Line item value before deduction of Discount
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("LineItemPreDiscountAmount")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal LineItemPreDiscountAmountValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool LineItemPreDiscountAmountValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? LineItemPreDiscountAmount {
            get {
                if ((LineItemPreDiscountAmountValueSpecified == true)) {
                    return LineItemPreDiscountAmountValue;
                }
                else {
                    return null;
                }
            }
            set {
                LineItemPreDiscountAmountValue = value.GetValueOrDefault();
                LineItemPreDiscountAmountValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrePaidAmount")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal PrePaidAmountValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool PrePaidAmountValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? PrePaidAmount {
            get {
                if ((PrePaidAmountValueSpecified == true)) {
                    return PrePaidAmountValue;
                }
                else {
                    return null;
                }
            }
            set {
                PrePaidAmountValue = value.GetValueOrDefault();
                PrePaidAmountValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CommissionAmount")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal CommissionAmountValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool CommissionAmountValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? CommissionAmount {
            get {
                if ((CommissionAmountValueSpecified == true)) {
                    return CommissionAmountValue;
                }
                else {
                    return null;
                }
            }
            set {
                CommissionAmountValue = value.GetValueOrDefault();
                CommissionAmountValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LineItemAmount")]
        public Collection<decimal> LineItemAmount {
            get {
                return this._lineItemAmount;
            }
            set {
                this._lineItemAmount = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LineItemAmountSpecified {
            get { return (LineItemAmount != null) && (LineItemAmount.Count != 0); }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LineItemGrossAmount")]
        public Collection<decimal> LineItemGrossAmount {
            get {
                return this._lineItemGrossAmount;
            }
            set {
                this._lineItemGrossAmount = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LineItemGrossAmountSpecified {
            get { return (LineItemGrossAmount != null) && (LineItemGrossAmount.Count != 0); }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("QuantityInvoiced")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal QuantityInvoicedValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool QuantityInvoicedValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? QuantityInvoiced {
            get {
                if ((QuantityInvoicedValueSpecified == true)) {
                    return QuantityInvoicedValue;
                }
                else {
                    return null;
                }
            }
            set {
                QuantityInvoicedValue = value.GetValueOrDefault();
                QuantityInvoicedValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UnitOfMeasure")]
        public string UnitOfMeasure { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ExchangeInformation")]
        public ExchangeInfoType ExchangeInformation { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OrderInformation")]
        public OrderAndDeliveryInfoType OrderInformation { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DeliveryInformation")]
        public OrderAndDeliveryInfoType DeliveryInformation { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SuppliersOrderInformation")]
        public OrderAndDeliveryInfoType SuppliersOrderInformation { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VatInfo")]
        public Collection<VatInfoType> VatInfo {
            get {
                return this._vatInfo;
            }
            set {
                this._vatInfo = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VatInfoSpecified {
            get { return (VatInfo != null) && (VatInfo.Count != 0); }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TaxInfo")]
        public Collection<DiscountChargesAndTaxType> TaxInfo {
            get {
                return this._taxInfo;
            }
            set {
                this._taxInfo = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TaxInfoSpecified {
            get { return (TaxInfo != null) && (TaxInfo.Count != 0); }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Discount")]
        public Collection<DiscountChargesAndTaxType> Discount {
            get {
                return this._discount;
            }
            set {
                this._discount = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountSpecified {
            get { return (Discount != null) && (Discount.Count != 0); }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Charges")]
        public Collection<DiscountChargesAndTaxType> Charges {
            get {
                return this._charges;
            }
            set {
                this._charges = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChargesSpecified {
            get { return (Charges != null) && (Charges.Count != 0); }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Invoicee")]
        public PartyType Invoicee { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Licencee")]
        public PartyType Licencee { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Duration")]
        public MeasureType Duration { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("StartDate", IsNullable=true, DataType="date")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Nullable<DateTime> StartDateValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool StartDateValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DateTime? StartDate {
            get {
                if ((StartDateValueSpecified == true)) {
                    return this.StartDateValue;
                }
                else {
                    return null;
                }
            }
            set {
                StartDateValue = value.GetValueOrDefault();
                StartDateValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EndDate", IsNullable=true, DataType="date")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Nullable<DateTime> EndDateValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool EndDateValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DateTime? EndDate {
            get {
                if ((EndDateValueSpecified == true)) {
                    return this.EndDateValue;
                }
                else {
                    return null;
                }
            }
            set {
                EndDateValue = value.GetValueOrDefault();
                EndDateValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SpecialCond")]
        public string SpecialCond { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PostingInformation")]
        public string PostingInformation { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PostingDetails")]
        public Collection<PostingDetailsType> PostingDetails {
            get {
                return this._postingDetails;
            }
            set {
                this._postingDetails = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PostingDetailsSpecified {
            get { return (PostingDetails != null) && (PostingDetails.Count != 0); }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Ref")]
        public Collection<RefWithCodeType> Ref {
            get {
                return this._ref;
            }
            set {
                this._ref = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RefSpecified {
            get { return (Ref != null) && (Ref.Count != 0); }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FreeText")]
        public Collection<string> FreeText {
            get {
                return this._freeText;
            }
            set {
                this._freeText = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FreeTextSpecified {
            get { return (FreeText != null) && (FreeText.Count != 0); }
        }
    }
}
