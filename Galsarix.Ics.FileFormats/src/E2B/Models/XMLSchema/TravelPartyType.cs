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
    [System.Xml.Serialization.XmlTypeAttribute("TravelPartyType", Namespace="http://www.e2b.no/XMLSchema")]
    public class TravelPartyType {
        
        /// <remarks/>
        [XmlElement("Private")]
        public PrivateType Private { get; set; }
        
        /// <remarks/>
        [XmlElement("Company")]
        public CompanyType Company { get; set; }
    }
}
