using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TransportDetailsType", Namespace="http://www.e2b.no/XMLSchema")]
    public class TransportDetailsType {
        
        /// <remarks/>
        [Required]
        [System.Xml.Serialization.XmlElementAttribute("ConsignmentStructure")]
        public ConsignmentStructureType ConsignmentStructure { get; set; }
        
        [XmlIgnore]
        Collection<DetailsType> _chargeItems;
        
        /// <remarks/>
        [Required]
        [XmlArray("ChargeItems")]
        [XmlArrayItem("Details", Namespace="http://www.e2b.no/XMLSchema")]
        public Collection<DetailsType> ChargeItems { 
            get {
                return _chargeItems;
            }
            set {
                _chargeItems = value;
            }
        }
        
        /// <remarks/>
        [XmlAttribute("MessageVersion")]
        public string MessageVersion { get; set; }
    }
}
