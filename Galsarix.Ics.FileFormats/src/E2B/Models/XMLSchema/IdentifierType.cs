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
    [XmlTypeAttribute("IdentifierType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("Sub-type - Unqualified Identifier type as defined by CCTS (Core Component Technical Specification)")]
    public class IdentifierType
    {
        [XmlTextAttribute()]
        public string Value
        {
            get;
            set;
        }

        [XmlAttributeAttribute("schemeId")]
        [Description("CCTS: The identification of the identification scheme, e.g. GTIN.")]
        public string SchemeId
        {
            get;
            set;
        }

        [XmlAttributeAttribute("schemeName")]
        [Description("CCTS: The name of the identification scheme.")]
        public string SchemeName
        {
            get;
            set;
        }

        [XmlAttributeAttribute("schemeAgencyName")]
        [Description("CCTS: The identification of the agency that maintains the identification scheme, e.g. GS1.")]
        public string SchemeAgencyName
        {
            get;
            set;
        }
    }
}
