using Galsarix.Ics.FileFormats.E2B.Models.XMLSchema;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.ComponentModel.DataAnnotations;
    using System.Xml;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("DateTimeType", Namespace="http://www.e2b.no/XMLSchema")]
    public partial class DateTimeType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Date", DataType="date")]
        [Required()]
        public System.DateTime Date { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Time", DataType="time")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public System.DateTime TimeValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool TimeValueSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? Time {
            get {
                if ((TimeValueSpecified == true)) {
                    return TimeValue;
                }
                else {
                    return null;
                }
            }
            set {
                TimeValue = value.GetValueOrDefault();
                TimeValueSpecified = (value != null);
            }
        }
    }
}
