namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("LineResponseType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.Description("Identifies a response to a document")]
    public class LineResponseType {
        
        [System.Xml.Serialization.XmlElementAttribute("LineReference")]
        [System.ComponentModel.DataAnnotations.Required()]
        [System.ComponentModel.Description("An association to a Response within a Line of a document")]
        public LineReferenceType LineReference {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Response")]
        [System.ComponentModel.DataAnnotations.Required()]
        [System.ComponentModel.Description("An association to the Response with information about the discrepancy in a docu" +
            "ment or document line to which the Response refers.")]
        public System.Collections.ObjectModel.Collection<ResponseType> Response {
            get;
            set;
        } = new System.Collections.ObjectModel.Collection<ResponseType>();
    }
}
