using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("typeCodedType", Namespace="http://www.e2b.no/XMLSchema")]
    public class TypeCodedType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("codeList")]
        public string CodeList { get; set; }
    }
}
