namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;
    using System.Diagnostics;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Collections.ObjectModel;
    
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("FlexAddressType", Namespace="http://www.e2b.no/XMLSchema")]
    public class FlexAddressType {
        
        [XmlIgnoreAttribute()]
        private Collection<string> _address;
        
        [RequiredAttribute()]
        [XmlElementAttribute("Address")]
        public Collection<string> Address {
            get {
                return this._address;
            }
            set {
                this._address = value;
            }
        }
        
        [XmlElementAttribute("PostalDistrict")]
        public string PostalDistrict { get; set; }
        
        [XmlElementAttribute("CountryCode")]
        public string CountryCode { get; set; }
    }
}
