namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("PackageType", Namespace="http://www.e2b.no/XMLSchema")]
    public class PackageType {
        
        private CcMeasure heightField;
        
        private CcMeasure widthField;
        
        private CcMeasure lengthField;
        
        private CcMeasure grossWeightField;
        
        private CcMeasure netWeightField;
        
        private CcMeasure volumeField;
        
        private CcMeasure loadingMetresField;
        
        private CcMeasure payableWeightField;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<ReferenceType> referenceField;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<FreeTextType> freeTextField;
        
        [System.Xml.Serialization.XmlElementAttribute("Height")]
        public CcMeasure Height {
            get {
                return this.heightField;
            }
            set {
                this.heightField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Width")]
        public CcMeasure Width {
            get {
                return this.widthField;
            }
            set {
                this.widthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Length")]
        public CcMeasure Length {
            get {
                return this.lengthField;
            }
            set {
                this.lengthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PackageTypeCode")]
        public CcCode PackageTypeCode {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PackageTypeText")]
        public string PackageTypeText {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Marking")]
        public string Marking {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("GrossWeight")]
        public CcMeasure GrossWeight {
            get {
                return this.grossWeightField;
            }
            set {
                this.grossWeightField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("NetWeight")]
        public CcMeasure NetWeight {
            get {
                return this.netWeightField;
            }
            set {
                this.netWeightField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Volume")]
        public CcMeasure Volume {
            get {
                return this.volumeField;
            }
            set {
                this.volumeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LoadingMetres")]
        public CcMeasure LoadingMetres {
            get {
                return this.loadingMetresField;
            }
            set {
                this.loadingMetresField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PayableWeight")]
        public CcMeasure PayableWeight {
            get {
                return this.payableWeightField;
            }
            set {
                this.payableWeightField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Reference")]
        public System.Collections.ObjectModel.Collection<ReferenceType> Reference {
            get {
                return this.referenceField;
            }
            set {
                this.referenceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReferenceSpecified {
            get {
                return ((this.Reference != null) 
                            && (this.Reference.Count != 0));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FreeText")]
        public System.Collections.ObjectModel.Collection<FreeTextType> FreeText {
            get {
                return this.freeTextField;
            }
            set {
                this.freeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FreeTextSpecified {
            get {
                return ((this.FreeText != null) 
                            && (this.FreeText.Count != 0));
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("packageId")]
        public string PackageId {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("idType")]
        public string IdType {
            get;
            set;
        }
    }
}
