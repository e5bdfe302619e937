namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.ComponentModel;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// SubType - Vat
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("VatType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("SubType - Vat")]
    public class VatType {
        
        private string vatCodeField;
        
        private decimal vatPercentField;
        
        private decimal vatBaseAmountField;
        
        private decimal vatAmountValueField;

        private bool vatAmountValueFieldSpecified;

        private decimal corporateVatBaseAmountValueField;

        private bool corporateVatBaseAmountValueFieldSpecified;

        private decimal corporateVatAmountValueField;

        private bool corporateVatAmountValueFieldSpecified;

        private decimal privateVatBaseAmountValueField;

        private bool privateVatBaseAmountValueFieldSpecified;

        private decimal privateVatAmountValueField;

        private bool privateVatAmountValueFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VatCode")]
        public string VatCode {
            get {
                return this.vatCodeField;
            }
            set {
                this.vatCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("VatPercent")]
        public decimal VatPercent {
            get {
                return this.vatPercentField;
            }
            set {
                this.vatPercentField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("VatBaseAmount")]
        public decimal VatBaseAmount {
            get {
                return this.vatBaseAmountField;
            }
            set {
                this.vatBaseAmountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VatAmount")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal VatAmountValue {
            get {
                return this.vatAmountValueField;
            }
            set {
                this.vatAmountValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool VatAmountValueSpecified {
            get {
                return this.vatAmountValueFieldSpecified;
            }
            set {
                this.vatAmountValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> VatAmount {
            get {
                if ((this.VatAmountValueSpecified == true)) {
                    return this.VatAmountValue;
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.VatAmountValue = value.GetValueOrDefault();
                this.VatAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CorporateVatBaseAmount")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal CorporateVatBaseAmountValue {
            get {
                return this.corporateVatBaseAmountValueField;
            }
            set {
                this.corporateVatBaseAmountValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool CorporateVatBaseAmountValueSpecified {
            get {
                return this.corporateVatBaseAmountValueFieldSpecified;
            }
            set {
                this.corporateVatBaseAmountValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> CorporateVatBaseAmount {
            get {
                if ((this.CorporateVatBaseAmountValueSpecified == true)) {
                    return this.CorporateVatBaseAmountValue;
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.CorporateVatBaseAmountValue = value.GetValueOrDefault();
                this.CorporateVatBaseAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CorporateVatAmount")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal CorporateVatAmountValue {
            get {
                return this.corporateVatAmountValueField;
            }
            set {
                this.corporateVatAmountValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool CorporateVatAmountValueSpecified {
            get {
                return this.corporateVatAmountValueFieldSpecified;
            }
            set {
                this.corporateVatAmountValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> CorporateVatAmount {
            get {
                if ((this.CorporateVatAmountValueSpecified == true)) {
                    return this.CorporateVatAmountValue;
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.CorporateVatAmountValue = value.GetValueOrDefault();
                this.CorporateVatAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrivateVatBaseAmount")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal PrivateVatBaseAmountValue {
            get {
                return this.privateVatBaseAmountValueField;
            }
            set {
                this.privateVatBaseAmountValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool PrivateVatBaseAmountValueSpecified {
            get {
                return this.privateVatBaseAmountValueFieldSpecified;
            }
            set {
                this.privateVatBaseAmountValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> PrivateVatBaseAmount {
            get {
                if ((this.PrivateVatBaseAmountValueSpecified == true)) {
                    return this.PrivateVatBaseAmountValue;
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.PrivateVatBaseAmountValue = value.GetValueOrDefault();
                this.PrivateVatBaseAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrivateVatAmount")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal PrivateVatAmountValue {
            get {
                return this.privateVatAmountValueField;
            }
            set {
                this.privateVatAmountValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool PrivateVatAmountValueSpecified {
            get {
                return this.privateVatAmountValueFieldSpecified;
            }
            set {
                this.privateVatAmountValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> PrivateVatAmount {
            get {
                if ((this.PrivateVatAmountValueSpecified == true)) {
                    return this.PrivateVatAmountValue;
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.PrivateVatAmountValue = value.GetValueOrDefault();
                this.PrivateVatAmountValueSpecified = value.HasValue;
            }
        }
    }
}
