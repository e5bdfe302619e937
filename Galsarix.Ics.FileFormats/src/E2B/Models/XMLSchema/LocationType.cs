namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("LocationType", Namespace="http://www.e2b.no/XMLSchema")]
    public class LocationType {
        
        [System.Xml.Serialization.XmlElementAttribute("Name")]
        public string Name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Coded")]
        public LocationCodeType Coded {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Date")]
        public string Date {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Time")]
        public string Time {
            get;
            set;
        }
    }
}
