namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("LocationCodeType", Namespace="http://www.e2b.no/XMLSchema")]
    public class LocationCodeType {
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("codeType")]
        public string CodeType {
            get;
            set;
        }
    }
}
