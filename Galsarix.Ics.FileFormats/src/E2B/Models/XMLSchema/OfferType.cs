namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("OfferType", Namespace="http://www.e2b.no/XMLSchema")]
    public class OfferType {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<FreeTextType> freeTextField;
        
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
        
        [System.Xml.Serialization.XmlAttributeAttribute("offerId")]
        public string OfferId {
            get;
            set;
        }
    }
}
