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
    [System.Xml.Serialization.XmlTypeAttribute("TermsOfDeliveryType", Namespace="http://www.e2b.no/XMLSchema")]
    public class TermsOfDeliveryType {
        
        /// <remarks/>
        [XmlElement("TODConditionCode")]
        public CcCode TODConditionCode { get; set; }
        
        /// <remarks/>
        [XmlElement("TODConditionCodeList")]
        public CcCode TODConditionCodeList { get; set; }
        
        /// <remarks/>
        [XmlElement("TODLocation")]
        public string TODLocation { get; set; }
    }
}
