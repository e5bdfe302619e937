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
    [System.Xml.Serialization.XmlTypeAttribute("PaymentDiscountType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("Sub-type - PaymentDiscount-information")]
    public partial class PaymentDiscountType {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DiscountPercent")]
        [Required()]
        public decimal DiscountPercent {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DiscountDays")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal DiscountDaysValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool DiscountDaysValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> DiscountDays {
            get {
                if ((this.DiscountDaysValueSpecified == true)) {
                    return this.DiscountDaysValue;
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.DiscountDaysValue = value.GetValueOrDefault();
                this.DiscountDaysValueSpecified = value.HasValue;
            }
        }
    }
}
