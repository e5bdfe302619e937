namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.ComponentModel;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("VolumeType", Namespace="http://www.e2b.no/XMLSchema")]
    public class VolumeType {
        
        private decimal valueField;

        private VolumeTypeMeasureUnit measureUnitValueField;

        private bool measureUnitValueFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public decimal Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("measureUnit")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public VolumeTypeMeasureUnit MeasureUnitValue {
            get {
                return this.measureUnitValueField;
            }
            set {
                this.measureUnitValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool MeasureUnitValueSpecified {
            get {
                return this.measureUnitValueFieldSpecified;
            }
            set {
                this.measureUnitValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public VolumeTypeMeasureUnit? MeasureUnit {
            get {
                if ((this.MeasureUnitValueSpecified == true)) {
                    return this.MeasureUnitValue;
                }
                else {
                    return new VolumeTypeMeasureUnit?();
                }
            }
            set {
                this.MeasureUnitValue = value.GetValueOrDefault();
                this.MeasureUnitValueSpecified = value.HasValue;
            }
        }
    }
}
