namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.ComponentModel;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// SubType - Voucher
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("VoucherType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("SubType - Voucher")]
    public class VoucherType {
        
        private string voucherNoField;
        
        private string uniqIDField;
        
        private string secretNumberField;
        
        private System.Collections.ObjectModel.Collection<RefWithCodeType> refField;
        
        private TotalsType totalsField;
        
        private System.Collections.ObjectModel.Collection<VatType> vatField;
        
        private string postingInformationField;
        
        private System.Collections.ObjectModel.Collection<PostingDetailsType> postingDetailsField;
        
        private System.Collections.ObjectModel.Collection<TelecomBaseItemDetailsType> detailsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VoucherNo")]
        public string VoucherNo {
            get {
                return this.voucherNoField;
            }
            set {
                this.voucherNoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UniqID")]
        public string UniqID {
            get {
                return this.uniqIDField;
            }
            set {
                this.uniqIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SecretNumber")]
        public string SecretNumber {
            get {
                return this.secretNumberField;
            }
            set {
                this.secretNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Ref")]
        public System.Collections.ObjectModel.Collection<RefWithCodeType> Ref {
            get {
                return this.refField;
            }
            set {
                this.refField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public bool RefSpecified {
            get {
                return Ref != null && Ref.Count > 0;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Totals")]
        public TotalsType Totals {
            get {
                return this.totalsField;
            }
            set {
                this.totalsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Vat")]
        public System.Collections.ObjectModel.Collection<VatType> Vat {
            get {
                return this.vatField;
            }
            set {
                this.vatField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public bool VatSpecified {
            get {
                return Vat != null && Vat.Count > 0;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PostingInformation")]
        public string PostingInformation {
            get {
                return this.postingInformationField;
            }
            set {
                this.postingInformationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PostingDetails")]
        public System.Collections.ObjectModel.Collection<PostingDetailsType> PostingDetails {
            get {
                return this.postingDetailsField;
            }
            set {
                this.postingDetailsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public bool PostingDetailsSpecified {
            get {
                return PostingDetails != null && PostingDetails.Count > 0;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Details")]
        public System.Collections.ObjectModel.Collection<TelecomBaseItemDetailsType> Details {
            get {
                return this.detailsField;
            }
            set {
                this.detailsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public bool DetailsSpecified {
            get {
                return Details != null && Details.Count > 0;
            }
        }
    }
}
