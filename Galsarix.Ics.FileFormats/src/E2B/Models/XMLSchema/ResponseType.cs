namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ResponseType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("Information about responses to a document (at the application level)")]
    public partial class ResponseType {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ReferenceID")]
        [System.ComponentModel.DescriptionAttribute("a reference to identfy the section (or line) of the document to which the " +
            "response applies")]
        public IdentifierType ReferenceID {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ResponseCode")]
        [System.ComponentModel.DescriptionAttribute("A code for the description of the response to the transaction document.")]
        public ResponseCodeType ResponseCode {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Description")]
        [System.ComponentModel.DescriptionAttribute("the description of the response to the transaction document.")]
        public string Description {
            get;
            set;
        }
    }
}
