namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("MeansOfTransportType", Namespace="http://www.e2b.no/XMLSchema")]
    public class MeansOfTransportType {
        
        [System.Xml.Serialization.XmlElementAttribute("MeansOfTransportId")]
        public string MeansOfTransportId {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CountryCode")]
        public CcCode CountryCode {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Name")]
        public string Name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("MeansOfTransportType")]
        public CcCode MeansOfTransportTypeProperty {
            get;
            set;
        }
    }
}
