using Galsarix.Ics.FileFormats.E2B.Models.XMLSchema;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    using System;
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
    [System.Xml.Serialization.XmlTypeAttribute("DestinationType", Namespace="http://www.e2b.no/XMLSchema")]
    public partial class DestinationType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DepartureArrival")]
        [Required()]
        public string DepartureArrival { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Departure")]
        public LocationType Departure { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Arrival")]
        public LocationType Arrival { get; set; }
    }
}
