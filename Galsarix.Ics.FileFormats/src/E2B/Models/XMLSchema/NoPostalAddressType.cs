namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("NoPostalAddressType", Namespace="http://www.e2b.no/XMLSchema")]
    public class NoPostalAddressType {
        
        [System.Xml.Serialization.XmlElementAttribute("StreetName")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string StreetName {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("StreetNumber")]
        public string StreetNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Postoffice")]
        public string Postoffice {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Postboxnumber")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string Postboxnumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PostalDistrictCode")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string PostalDistrictCode {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PostalDistrictName")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string PostalDistrictName {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CountryCode")]
        public string CountryCode {
            get;
            set;
        }
    }
}
