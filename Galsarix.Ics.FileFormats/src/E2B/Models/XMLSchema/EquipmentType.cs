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
    [XmlTypeAttribute("EquipmentType", Namespace="http://www.e2b.no/XMLSchema")]
    public class EquipmentType {
        
        [XmlElementAttribute("EquipmentType")]
        public CcCode EquipmentTypeProperty { get; set; }

        [XmlElementAttribute("EquipmentId")]
        public string EquipmentId { get; set; }
        
        [XmlElementAttribute("ReadingMethode")]
        public string ReadingMethode { get; set; }
        
        [XmlElementAttribute("Size")]
        public string Size { get; set; }
        
        [XmlElementAttribute("Weight")]
        public CcMeasure Weight { get; set; }
        
        [XmlElementAttribute("Height")]
        public CcMeasure Height { get; set; }
        
        [XmlElementAttribute("Width")]
        public CcMeasure Width { get; set; }
        
        [XmlElementAttribute("Length")]
        public CcMeasure Length { get; set; }
        
        [XmlElementAttribute("Volume")]
        public CcMeasure Volume { get; set; }
    }
}
