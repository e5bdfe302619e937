namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;
    using System.Diagnostics;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("EnergyDetailsType", Namespace="http://www.e2b.no/XMLSchema")]
    [DescriptionAttribute("SubType - Energy Details information")]
    public class EnergyDetailsType {
        
        [XmlElementAttribute("Supplier")]
        public PartyType Supplier { get; set; }
    }
}
