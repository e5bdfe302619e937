namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;
    using System.Diagnostics;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Collections.ObjectModel;
    
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("DocumentResponseType", Namespace="http://www.e2b.no/XMLSchema")]
    [DescriptionAttribute("information about responses to a document (at the application level)")]
    public class DocumentResponseType {
        
        [XmlIgnoreAttribute()]
        private Collection<LineResponseType> _lineResponse;
        
        [RequiredAttribute()]
        [XmlElementAttribute("Response")]
        [DescriptionAttribute("The response to the document")]
        public ResponseType Response { get; set; }
        
        [RequiredAttribute()]
        [XmlElementAttribute("DocumentReference")]
        [DescriptionAttribute("associates the Line with a Document")]
        public DocumentReferenceType DocumentReference { get; set; }
        
        [XmlElementAttribute("IssuerParty")]
        [DescriptionAttribute("The party who issued a document")]
        public PartyType IssuerParty { get; set; }
        
        [XmlElementAttribute("RecipientParty")]
        [DescriptionAttribute("The party to whom the document is intended")]
        public PartyType RecipientParty { get; set; }
        
        [XmlElementAttribute("LineResponse")]
        [DescriptionAttribute("Response to various lines in the document")]
        public Collection<LineResponseType> LineResponse {
            get {
                return this._lineResponse;
            }
            set {
                this._lineResponse = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool LineResponseSpecified {
            get {
                return LineResponse != null && LineResponse.Count != 0;
            }
        }
    }
}
