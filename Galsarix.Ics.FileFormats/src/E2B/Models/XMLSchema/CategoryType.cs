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
    [XmlTypeAttribute("CategoryType", Namespace = "http://www.e2b.no/XMLSchema")]
    public class CategoryType
    {
        [XmlTextAttribute()]
        public string Value
        { get; set; }

        [XmlAttributeAttribute("coded")]
        public string Coded
        { get; set; }
    }
}
