namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    using System.Xml.Serialization;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("ccMeasure", Namespace = "http://www.e2b.no/XMLSchema")]
    public class CcMeasure
    {
        [XmlTextAttribute()]
        public decimal Value
        { get; set; }

        [XmlAttributeAttribute("unitCode")]
        public string UnitCode
        { get; set; }
    }
}
