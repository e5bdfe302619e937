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
    [XmlTypeAttribute("ccCode", Namespace = "http://www.e2b.no/XMLSchema")]
    public class CcCode
    {
        [XmlTextAttribute()]
        public string Value
        { get; set; }

        [XmlAttributeAttribute("codeListIdentifier")]
        public string CodeListIdentifier
        { get; set; }

        [XmlAttributeAttribute("codeListAgencyIdentifier")]
        public string CodeListAgencyIdentifier
        { get; set; }

        [XmlAttributeAttribute("name")]
        public string Name
        { get; set; }
    }
}
