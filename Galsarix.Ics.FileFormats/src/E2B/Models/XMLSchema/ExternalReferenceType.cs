namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;
    using System.Diagnostics;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("ExternalReferenceType", Namespace="http://www.e2b.no/XMLSchema")]
    [DescriptionAttribute("information directly relating to an external referece, meaning a doument stored in" +
        " an other location")]
    public class ExternalReferenceType {
        
        [XmlElementAttribute("URI")]
        [DescriptionAttribute("The Uniform Resource Identifier (URI) that identifies where the extenal document" +
            " is located.")]
        public IdentifierType URI { get; set; }
        
        [XmlElementAttribute("DocumentHash")]
        [DescriptionAttribute("Specifies the hash code for the external stored document")]
        public string DocumentHash { get; set; }
        
        [XmlElementAttribute("ExpiryDateTime", DataType="dateTime")]
        [DescriptionAttribute("the date on which the document can no longe be found on the URI.")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public DateTime ExpiryDateTimeValue { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool ExpiryDateTimeValueSpecified { get; set; }

        [XmlIgnoreAttribute()]
        public DateTime? ExpiryDateTime {
            get => ExpiryDateTimeValueSpecified ? (DateTime?) ExpiryDateTimeValue : null;
            set {
                ExpiryDateTimeValue = value.GetValueOrDefault();
                ExpiryDateTimeValueSpecified = value.HasValue;
            }
        }
    }
}
