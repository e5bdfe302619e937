namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("PaymentType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("Sub-type - Payment-information")]
    public partial class PaymentType {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<PaymentDiscountType> _paymentDiscount;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private string _currency = "NOK";
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DueDate", DataType="date")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.DateTime DueDateValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool DueDateValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> DueDate {
            get {
                if ((this.DueDateValueSpecified == true)) {
                    return this.DueDateValue;
                }
                else {
                    return new System.Nullable<System.DateTime>();
                }
            }
            set {
                this.DueDateValue = value.GetValueOrDefault();
                this.DueDateValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Currency")]
        [Required()]
        public string Currency {
            get {
                return this._currency;
            }
            set {
                this._currency = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("KidNumber")]
        public string KidNumber {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PaymentTerms")]
        public string PaymentTerms {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PaymentDiscount")]
        public System.Collections.ObjectModel.Collection<PaymentDiscountType> PaymentDiscount {
            get {
                return this._paymentDiscount;
            }
            set {
                this._paymentDiscount = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PaymentDiscountSpecified {
            get {
                return this.PaymentDiscount != null && this.PaymentDiscount.Count != 0;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OverDuePercent")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal OverDuePercentValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool OverDuePercentValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> OverDuePercent {
            get {
                if ((this.OverDuePercentValueSpecified == true)) {
                    return this.OverDuePercentValue;
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.OverDuePercentValue = value.GetValueOrDefault();
                this.OverDuePercentValueSpecified = value.HasValue;
            }
        }
    }
}
