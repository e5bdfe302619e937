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
    [System.Xml.Serialization.XmlTypeAttribute("TelecomInfoType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("SubType - TelecomInformation")]
    public class TelecomInfoType {
        
        /// <remarks/>
        [XmlElement("TelecomHeader")]
        public TelecomHeaderType TelecomHeader { get; set; }
        
        [XmlIgnore]
        Collection<TelecomDetailsType> _telecomDetails;
        
        /// <remarks/>
        [XmlElement("TelecomDetails")]
        public Collection<TelecomDetailsType> TelecomDetails { 
            get {
                return _telecomDetails;
            }
            set {
                _telecomDetails = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnore]
        public bool TelecomDetailsSpecified {
            get {
                return TelecomDetails != null && TelecomDetails.Count != 0;
            }
        }
        
        /// <remarks/>
        [XmlAttribute("MessageVersion")]
        public string MessageVersion { get; set; }
    }
}
