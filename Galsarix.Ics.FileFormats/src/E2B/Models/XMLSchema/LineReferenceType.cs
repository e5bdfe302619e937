namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("LineReferenceType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.Description("Definition&gt;Information about a Line Reference")]
    public class LineReferenceType {
        
        [System.Xml.Serialization.XmlElementAttribute("LineID")]
        [System.ComponentModel.DataAnnotations.Required()]
        [System.ComponentModel.Description("The identifier for the Line assigned by the Document Issuer")]
        public IdentifierType LineID {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("GloballyUniqueGUID")]
        [System.ComponentModel.Description("A computer-generated globally unique identifier (GUID) for the Line Reference instance")]
        public IdentifierType GloballyUniqueGUID {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LineStatusCode")]
        [System.ComponentModel.Description("Identifies the status of the line with respect to its original state")]
        public string LineStatusCode {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DocumentReference")]
        [System.ComponentModel.Description("An association to Document Reference")]
        public DocumentReferenceType DocumentReference {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("AccountingDocumentReference")]
        [System.ComponentModel.Description("Associates the Line with an Accounting Document. !!!! Contains additional information in UBL !!!!")]
        public string AccountingDocumentReference {
            get;
            set;
        }
    }
}
