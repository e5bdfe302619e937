namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.ComponentModel;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Sub-type - Vat-information for totals
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("VatTotInfoType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("Sub-type - Vat-information for totals")]
    public class VatTotInfoType {
        
        private decimal vatPercentValueField;

        private bool vatPercentValueFieldSpecified;

        private decimal vatBaseAmountValueField;

        private bool vatBaseAmountValueFieldSpecified;

        private decimal vatAmountValueField;

        private bool vatAmountValueFieldSpecified;

        private ExchangeInfoType exchangeInformationField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VatPercent")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal VatPercentValue {
            get {
                return this.vatPercentValueField;
            }
            set {
                this.vatPercentValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool VatPercentValueSpecified {
            get {
                return this.vatPercentValueFieldSpecified;
            }
            set {
                this.vatPercentValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> VatPercent {
            get {
                if ((this.VatPercentValueSpecified == true)) {
                    return this.VatPercentValue;
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.VatPercentValue = value.GetValueOrDefault();
                this.VatPercentValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VatBaseAmount")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal VatBaseAmountValue {
            get {
                return this.vatBaseAmountValueField;
            }
            set {
                this.vatBaseAmountValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool VatBaseAmountValueSpecified {
            get {
                return this.vatBaseAmountValueFieldSpecified;
            }
            set {
                this.vatBaseAmountValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> VatBaseAmount {
            get {
                if ((this.VatBaseAmountValueSpecified == true)) {
                    return this.VatBaseAmountValue;
                }
                else {
                    return new System.Nullable<decimal>();
                }
            }
            set {
                this.VatBaseAmountValue = value.GetValueOrDefault();
                this.VatBaseAmountValueSpecified = value.HasValue;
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
        [System.Xml.Serialization.XmlElementAttribute("ExchangeInformation")]
        public ExchangeInfoType ExchangeInformation {
            get {
                return this.exchangeInformationField;
            }
            set {
                this.exchangeInformationField = value;
            }
        }
    }
}
