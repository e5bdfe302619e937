namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("LocationTransportType", Namespace="http://www.e2b.no/XMLSchema")]
    public class LocationTransportType {
        
        [System.Xml.Serialization.XmlElementAttribute("LocationTransportType")]
        public CcCode LocationTransportTypeProperty {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LocationName")]
        public string LocationName {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CountryCode")]
        public CcCode CountryCode {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("locationId")]
        public string LocationId {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("idType")]
        public string IdType {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("subClass")]
        [System.ComponentModel.DataAnnotations.Required()]
        public LocationTransportTypeSubClass SubClass {
            get;
            set;
        }
    }
}
