namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    using System.Xml.Serialization;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel;
    using System.Diagnostics;

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("CardInformationType", Namespace = "http://www.e2b.no/XMLSchema")]
    [DescriptionAttribute("SubType Card-Information")]
    public class CardInformationType
    {
        [RequiredAttribute()]
        [XmlElementAttribute("CardHeaderInfo")]
        public CardHeaderInfoType CardHeaderInfo
        { get; set; }

        [RequiredAttribute()]
        [XmlElementAttribute("CardDetailsInfo")]
        public CardDetailsInfoType CardDetailsInfo
        { get; set; }
    }
}
