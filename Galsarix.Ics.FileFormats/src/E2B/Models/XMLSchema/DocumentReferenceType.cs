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
    [XmlTypeAttribute("DocumentReferenceType", Namespace="http://www.e2b.no/XMLSchema")]
    [DescriptionAttribute("Information about a Document referred to in another Document")]
    public class DocumentReferenceType {
        
        [XmlIgnoreAttribute()]
        private Collection<string> _xPath;
        
        [RequiredAttribute()]
        [XmlElementAttribute("ID")]
        [DescriptionAttribute("The identifier for the Document being referred to")]
        public IdentifierType ID { get; set; }
        
        [RequiredAttribute()]
        [XmlElementAttribute("DocumentType")]
        [DescriptionAttribute("New element in e2b. Not in UBL-message")]
        public string DocumentType { get; set; }
        
        [XmlElementAttribute("CopyIndicator")]
        [RegularExpressionAttribute("(false)|(true)")]
        [DescriptionAttribute("Indicates whether the referenced Document is a copy (true) or the original (false" +
            ")")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool CopyIndicatorValue { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool CopyIndicatorValueSpecified { get; set; }

        [XmlIgnoreAttribute()]
        public bool? CopyIndicator {
            get => CopyIndicatorValueSpecified ? (bool?) CopyIndicatorValue : null;
            set {
                CopyIndicatorValue = value.GetValueOrDefault();
                CopyIndicatorValueSpecified = value.HasValue;
            }
        }

        [XmlElementAttribute("GUID")]
        [DescriptionAttribute("A computer-generated globally unique identifier (GUID) for the referenced Docume" +
            "nt instance")]
        public IdentifierType GUID { get; set; }
        
        [XmlElementAttribute("IssueDate", DataType="date")]
        [DescriptionAttribute("The date assigned by the sender of the referenced Document on which the referen" +
            "ced Document was issued")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public DateTime IssueDateValue { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool IssueDateValueSpecified { get; set; }

        [XmlIgnoreAttribute()]
        public DateTime? IssueDate {
            get => IssueDateValueSpecified ? (DateTime?) IssueDateValue : null;
            set {
                IssueDateValue = value.GetValueOrDefault();
                IssueDateValueSpecified = value.HasValue;
            }
        }

        [XmlElementAttribute("Qualifier")]
        [DescriptionAttribute("A qualifier for additional unknown Documents")]
        public string Qualifier { get; set; }
        
        [XmlElementAttribute("XPath")]
        [DescriptionAttribute("Refers to another part of the same document instance")]
        public Collection<string> XPath {
            get {
                return this._xPath;
            }
            set {
                this._xPath = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool XPathSpecified {
            get {
                return XPath != null && XPath.Count != 0;
            }
        }
        
        [XmlElementAttribute("Attachment")]
        [DescriptionAttribute("An attached document, external refered to, refered in the MIME location or embedd" +
            "ed.")]
        public AttachmentResponseType Attachment { get; set; }
    }
}
