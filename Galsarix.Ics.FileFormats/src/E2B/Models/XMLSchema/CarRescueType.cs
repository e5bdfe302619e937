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
    [XmlTypeAttribute("CarRescueType", Namespace = "http://www.e2b.no/XMLSchema")]
    [DescriptionAttribute("SubType - CarRescue-details")]
    public class CarRescueType
    {
        [XmlElementAttribute("PlaceOfDamage")]
        public string PlaceOfDamage
        { get; set; }

        [XmlElementAttribute("HomeOrOffice")]
        public string HomeOrOffice
        { get; set; }

        [XmlElementAttribute("PrivateOrBusiness")]
        public string PrivateOrBusiness
        { get; set; }

        [XmlElementAttribute("PlaceOfRescue")]
        public string PlaceOfRescue
        { get; set; }
    }
}
