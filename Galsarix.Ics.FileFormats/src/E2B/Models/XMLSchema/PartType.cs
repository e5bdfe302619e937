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
    [System.Xml.Serialization.XmlTypeAttribute("PartType", Namespace="http://www.e2b.no/XMLSchema")]
    public partial class PartType {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<AddressTransportType> _address;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<ContactTransportType> _contact;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<ReferenceType> _reference;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<FreeTextType> _freeText;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Name")]
        public string Name {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VATNo")]
        public string VATNo {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CustomsCreditNo")]
        public string CustomsCreditNo {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AccountNo")]
        public string AccountNo {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BankName")]
        public string BankName {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SwiftCode")]
        public string SwiftCode {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Address")]
        public System.Collections.ObjectModel.Collection<AddressTransportType> Address {
            get {
                return this._address;
            }
            set {
                this._address = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AddressSpecified {
            get {
                return this.Address != null && this.Address.Count != 0;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Contact")]
        public System.Collections.ObjectModel.Collection<ContactTransportType> Contact {
            get {
                return this._contact;
            }
            set {
                this._contact = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ContactSpecified {
            get {
                return this.Contact != null && this.Contact.Count != 0;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Reference")]
        public System.Collections.ObjectModel.Collection<ReferenceType> Reference {
            get {
                return this._reference;
            }
            set {
                this._reference = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReferenceSpecified {
            get {
                return this.Reference != null && this.Reference.Count != 0;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FreeText")]
        public System.Collections.ObjectModel.Collection<FreeTextType> FreeText {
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
                return this.FreeText != null && this.FreeText.Count != 0;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("subClass")]
        [Required()]
        public PartyRoleType SubClass {
            get;
            set;
        }
    
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("partyId")]
        public string PartyId {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("idType")]
        public string IdType {
            get;
            set;
        }
    }
}
