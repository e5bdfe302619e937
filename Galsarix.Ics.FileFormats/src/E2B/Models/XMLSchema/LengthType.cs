namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("LengthType", Namespace="http://www.e2b.no/XMLSchema")]
    public class LengthType {
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public decimal Value {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("measureUnit")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public LengthTypeMeasureUnit MeasureUnitValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool MeasureUnitValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LengthTypeMeasureUnit? MeasureUnit
        {
            get {
                if ((this.MeasureUnitValueSpecified == true)) {
                    return MeasureUnitValue;
                }
                else {
                    return null;
                }
            }
            set {
                MeasureUnitValue = value.GetValueOrDefault();
                MeasureUnitValueSpecified = (value != null);
            }
        }
    }
}
