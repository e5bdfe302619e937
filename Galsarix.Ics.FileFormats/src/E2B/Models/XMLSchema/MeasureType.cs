namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("MeasureType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.Description("CCTS: Måleenhet med attributt som angir enhet")]
    public class MeasureType {
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public decimal Value {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("unitCode")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string UnitCode {
            get;
            set;
        }
    }
}
