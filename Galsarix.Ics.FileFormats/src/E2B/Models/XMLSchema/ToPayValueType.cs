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
    [System.Xml.Serialization.XmlTypeAttribute("ToPayValueType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("Split for mapping to giroformat")]
    public class ToPayValueType {
        
        /// <remarks/>
        [XmlText()]
        public decimal Value { get; set; }
        
        /// <remarks/>
        [XmlAttribute("integerValue")]
        public string IntegerValue { get; set; }
        
        /// <remarks/>
        [XmlAttribute("decimalValue")]
        public string DecimalValue { get; set; }
        
        /// <remarks/>
        [XmlAttribute("modulus")]
        public string Modulus { get; set; }
    }
}
