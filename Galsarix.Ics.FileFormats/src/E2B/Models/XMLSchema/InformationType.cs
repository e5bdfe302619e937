using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("InformationType", Namespace="http://www.e2b.no/XMLSchema")]
    public class InformationType
    {
        [XmlAttributeAttribute("number")]
        public string Number
        {
            get;
            set;
        }

        [XmlTextAttribute()]
        public string Value
        {
            get;
            set;
        }
    }
}
