using Galsarix.Ics.FileFormats.E2B.Models.XMLSchema;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    using System;
    using System.Collections.Generic;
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
    [System.Xml.Serialization.XmlTypeAttribute("DiscountChargesAndTaxType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("Sub-type - Info. about Discount or Charges")]
    public partial class DiscountChargesAndTaxType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Code")]
        public string Code { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Description")]
        public string Description { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Percent")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal PercentValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool PercentValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Percent {
            get {
                if ((PercentValueSpecified == true)) {
                    return PercentValue;
                }
                else {
                    return null;
                }
            }
            set {
                PercentValue = value.GetValueOrDefault();
                PercentValueSpecified = (value != null);
            }
        }
        
        /// <summary>
        /// Used in case of Discount Type = "C"
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("BaseAmount")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal BaseAmountValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool BaseAmountValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? BaseAmount {
            get {
                if ((BaseAmountValueSpecified == true)) {
                    return BaseAmountValue;
                }
                else {
                    return null;
                }
            }
            set {
                BaseAmountValue = value.GetValueOrDefault();
                BaseAmountValueSpecified = (value != null);
            }
        }
        
        /// <summary>
        /// The Net Amount PAYABLE REGARDLES of whether Discount or Charge is Positive or Negative!
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Amount")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal AmountValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool AmountValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Amount {
            get {
                if ((AmountValueSpecified == true)) {
                    return AmountValue;
                }
                else {
                    return null;
                }
            }
            set {
                AmountValue = value.GetValueOrDefault();
                AmountValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Quantity")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal QuantityValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool QuantityValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Quantity {
            get {
                if ((QuantityValueSpecified == true)) {
                    return QuantityValue;
                }
                else {
                    return null;
                }
            }
            set {
                QuantityValue = value.GetValueOrDefault();
                QuantityValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UnitOfMeasure")]
        public string UnitOfMeasure { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RatePerUnit")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal RatePerUnitValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool RatePerUnitValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? RatePerUnit {
            get {
                if ((RatePerUnitValueSpecified == true)) {
                    return RatePerUnitValue;
                }
                else {
                    return null;
                }
            }
            set {
                RatePerUnitValue = value.GetValueOrDefault();
                RatePerUnitValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VatInfo")]
        public VatInfoType VatInfo { get; set; }
        
        /// <summary>
        /// Text
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("CalculationSequence")]
        public string CalculationSequence { get; set; }
    }
}
