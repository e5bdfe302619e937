namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Sub-type - Bank information
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("BankInfoType", Namespace="http://www.e2b.no/XMLSchema")]
    public partial class BankInfoType {
        
        private BankInfoTypeAccountNumber accountNumberField;
        
        private BankInfoTypeUkUkAccountNumber ukUkAccountNumberField;
        
        private BankInfoTypeIntlIban intlIbanField;
        
        private BankInfoTypeIntlSwift1 intlSwift1Field;
        
        private BankInfoTypeIntlSwift2 intlSwift2Field;
        
        private BankInfoTypeIntlName intlNameField;
        
        private BankInfoTypeIntlAddress intlAddressField;
        
        private BankInfoTypeIntlCity intlCityField;
        
        private BankInfoTypeIntlStateOrProvince intlStateOrProvinceField;
        
        private BankInfoTypeIntlPostalCode intlPostalCodeField;
        
        private BankInfoTypeIntlCountryCode intlCountryCodeField;
        
        private string bankNumberField;
        
        private string bankNameField;
        
        private string bankReferenceField;
        
        private AddressType bankAddressField;
        
        /// <remarks/>
        public BankInfoTypeAccountNumber AccountNumber {
            get {
                return this.accountNumberField;
            }
            set {
                this.accountNumberField = value;
            }
        }
        
        /// <remarks/>
        public BankInfoTypeUkUkAccountNumber UkUkAccountNumber {
            get {
                return this.ukUkAccountNumberField;
            }
            set {
                this.ukUkAccountNumberField = value;
            }
        }
        
        /// <remarks/>
        public BankInfoTypeIntlIban IntlIban {
            get {
                return this.intlIbanField;
            }
            set {
                this.intlIbanField = value;
            }
        }
        
        /// <remarks/>
        public BankInfoTypeIntlSwift1 IntlSwift1 {
            get {
                return this.intlSwift1Field;
            }
            set {
                this.intlSwift1Field = value;
            }
        }
        
        /// <remarks/>
        public BankInfoTypeIntlSwift2 IntlSwift2 {
            get {
                return this.intlSwift2Field;
            }
            set {
                this.intlSwift2Field = value;
            }
        }
        
        /// <remarks/>
        public BankInfoTypeIntlName IntlName {
            get {
                return this.intlNameField;
            }
            set {
                this.intlNameField = value;
            }
        }
        
        /// <remarks/>
        public BankInfoTypeIntlAddress IntlAddress {
            get {
                return this.intlAddressField;
            }
            set {
                this.intlAddressField = value;
            }
        }
        
        /// <remarks/>
        public BankInfoTypeIntlCity IntlCity {
            get {
                return this.intlCityField;
            }
            set {
                this.intlCityField = value;
            }
        }
        
        /// <remarks/>
        public BankInfoTypeIntlStateOrProvince IntlStateOrProvince {
            get {
                return this.intlStateOrProvinceField;
            }
            set {
                this.intlStateOrProvinceField = value;
            }
        }
        
        /// <remarks/>
        public BankInfoTypeIntlPostalCode IntlPostalCode {
            get {
                return this.intlPostalCodeField;
            }
            set {
                this.intlPostalCodeField = value;
            }
        }
        
        /// <remarks/>
        public BankInfoTypeIntlCountryCode IntlCountryCode {
            get {
                return this.intlCountryCodeField;
            }
            set {
                this.intlCountryCodeField = value;
            }
        }
        
        /// <remarks/>
        public string BankNumber {
            get {
                return this.bankNumberField;
            }
            set {
                this.bankNumberField = value;
            }
        }
        
        /// <remarks/>
        public string BankName {
            get {
                return this.bankNameField;
            }
            set {
                this.bankNameField = value;
            }
        }
        
        /// <remarks/>
        public string BankReference {
            get {
                return this.bankReferenceField;
            }
            set {
                this.bankReferenceField = value;
            }
        }
        
        /// <remarks/>
        public AddressType BankAddress {
            get {
                return this.bankAddressField;
            }
            set {
                this.bankAddressField = value;
            }
        }
    }
}
