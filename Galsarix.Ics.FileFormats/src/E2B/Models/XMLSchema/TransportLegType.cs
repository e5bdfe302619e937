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
    [System.Xml.Serialization.XmlTypeAttribute("TransportLegType", Namespace="http://www.e2b.no/XMLSchema")]
    public class TransportLegType {
        
        /// <remarks/>
        [XmlElement("TransportLegType")]
        public CcCode TransportLegTypeProperty { get; set; }
        
        /// <remarks/>
        [XmlElement("TransportLegId")]
        public string TransportLegId { get; set; }
        
        /// <remarks/>
        [XmlElement("ModeOfTransport")]
        public CcCode ModeOfTransport { get; set; }
        
        /// <remarks/>
        [XmlElement("MeansOfTransport")]
        public MeansOfTransportType MeansOfTransport { get; set; }
        
        [XmlIgnore]
        Collection<LocationTransportType> _location;
        
        /// <remarks/>
        [XmlElement("Location")]
        public Collection<LocationTransportType> Location { 
            get {
                return _location;
            }
            set {
                _location = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnore]
        public bool LocationSpecified {
            get {
                return Location != null && Location.Count != 0;
            }
        }
    }
}
