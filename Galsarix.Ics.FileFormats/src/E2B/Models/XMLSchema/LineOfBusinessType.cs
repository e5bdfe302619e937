namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("LineOfBusinessType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.Description("Lovlige verdier: 1=Kort 2=Reise 3=Telecom 4=Transport 5=Frakt 6=Energi 9=Generelle varer")]
    public class LineOfBusinessType {
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public BusinessCodeType Value {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("codetext")]
        public string Codetext {
            get;
            set;
        }
    }
}
