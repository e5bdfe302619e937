namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.e2b.no/XMLSchema")]
    public class CarCaravanType {
        
        [System.Xml.Serialization.XmlElementAttribute("Car")]
        [System.ComponentModel.DataAnnotations.Required()]
        public VehichleType Car {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Caravan")]
        [System.ComponentModel.DataAnnotations.Required()]
        public VehichleType Caravan {
            get;
            set;
        }
    }
}
