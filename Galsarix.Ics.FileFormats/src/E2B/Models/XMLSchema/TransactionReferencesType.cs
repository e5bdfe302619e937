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
    [System.Xml.Serialization.XmlTypeAttribute("TransactionReferencesType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("SubType - Transaction References")]
    public class TransactionReferencesType {
        
        /// <remarks/>
        [XmlElement("BookingReference")]
        public string BookingReference { get; set; }
        
        /// <remarks/>
        [XmlElement("CustomerReference")]
        public string CustomerReference { get; set; }
        
        /// <remarks/>
        [XmlElement("ProjectNumber")]
        public string ProjectNumber { get; set; }
        
        /// <remarks/>
        [XmlElement("RequisitionNumber")]
        public string RequisitionNumber { get; set; }
        
        /// <remarks/>
        [XmlElement("EmployeeId")]
        public string EmployeeId { get; set; }
    }
}
