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
    [System.Xml.Serialization.XmlTypeAttribute("VarianceDescriptionType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("SubType - Structured information about variance")]
    public class VarianceDescriptionType {
        
        /// <remarks/>
        [Required]
        [XmlElement("PropertyCode")]
        public string PropertyCode { get; set; }
        
        /// <remarks/>
        [Required]
        [XmlElement("PropertyValue")]
        public string PropertyValue { get; set; }
        
        /// <remarks/>
        [Required]
        [XmlElement("PropertyPriceFactor")]
        public string PropertyPriceFactor { get; set; }
    }
}
