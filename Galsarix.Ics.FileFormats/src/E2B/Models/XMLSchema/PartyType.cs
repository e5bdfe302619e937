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
    [System.Xml.Serialization.XmlTypeAttribute("PartyType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("Sub-type - Party-information")]
    public partial class PartyType {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<ContactPersonType> _contactPerson;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<RefWithCodeType> _ref;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PartyId")]
        public IdentifierType PartyId {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LocationId")]
        public IdentifierType LocationId {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Name")]
        [Required()]
        public string Name {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ContactInformation")]
        public ContactInformationType ContactInformation {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("StreetAddress")]
        public AddressType StreetAddress {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PostalAddress")]
        public AddressType PostalAddress {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ContactPerson")]
        public System.Collections.ObjectModel.Collection<ContactPersonType> ContactPerson {
            get {
                return this._contactPerson;
            }
            set {
                this._contactPerson = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ContactPersonSpecified {
            get {
                return this.ContactPerson != null && this.ContactPerson.Count != 0;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OrgNumber")]
        public string OrgNumber {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VatId")]
        public string VatId {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Department")]
        public string Department {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AccountInformation")]
        public AccountInformationType AccountInformation {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ProjectRef")]
        public string ProjectRef {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ContractNumber")]
        public string ContractNumber {
            get;
            set;
        }
        
        /// <remarks/>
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
                return this.Ref != null && this.Ref.Count != 0;
            }
        }
    }
}
