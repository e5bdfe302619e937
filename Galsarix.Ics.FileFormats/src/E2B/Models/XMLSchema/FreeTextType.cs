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
    [XmlTypeAttribute("FreeTextType", Namespace="http://www.e2b.no/XMLSchema")]
    public class FreeTextType {
        
        [XmlElementAttribute("Usage")]
        public CcCode Usage { get; set; }
        
        [XmlElementAttribute("Text")]
        public string Text { get; set; }

        [XmlElementAttribute("NoOfCharacters")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public decimal NoOfCharactersValue { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool NoOfCharactersValueSpecified { get; set; }

        [XmlIgnoreAttribute()]
        public decimal? NoOfCharacters {
            get => NoOfCharactersValueSpecified ? (decimal?) NoOfCharactersValue : null;
            set {
                NoOfCharactersValue = value.GetValueOrDefault();
                NoOfCharactersValueSpecified = value.HasValue;
            }
        }
    }
}
