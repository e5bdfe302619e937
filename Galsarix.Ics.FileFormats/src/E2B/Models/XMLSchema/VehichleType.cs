namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("VehichleType", Namespace="http://www.e2b.no/XMLSchema")]
    public class VehichleType {
        
        private string numberOfTypeField;
        
        private string typeTextField;
        
        private VehichleTypeTypeCoded typeCodedField;
        
        private string markNameField;
        
        private LengthType heightField;
        
        private LengthType lengthField;
        
        private WeightType weightField;
        
        private System.Collections.ObjectModel.Collection<string> registrationNumberField;
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("NumberOfType")]
        public string NumberOfType {
            get {
                return this.numberOfTypeField;
            }
            set {
                this.numberOfTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("TypeText")]
        public string TypeText {
            get {
                return this.typeTextField;
            }
            set {
                this.typeTextField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TypeCoded")]
        public VehichleTypeTypeCoded TypeCoded {
            get {
                return this.typeCodedField;
            }
            set {
                this.typeCodedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MarkName")]
        public string MarkName {
            get {
                return this.markNameField;
            }
            set {
                this.markNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Height")]
        public LengthType Height {
            get {
                return this.heightField;
            }
            set {
                this.heightField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("Length")]
        public LengthType Length {
            get {
                return this.lengthField;
            }
            set {
                this.lengthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Weight")]
        public WeightType Weight {
            get {
                return this.weightField;
            }
            set {
                this.weightField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RegistrationNumber")]
        public System.Collections.ObjectModel.Collection<string> RegistrationNumber {
            get {
                return this.registrationNumberField;
            }
            set {
                this.registrationNumberField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public bool RegistrationNumberSpecified {
            get {
                return RegistrationNumber != null && RegistrationNumber.Count > 0;
            }
        }
    }
}
