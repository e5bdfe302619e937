namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    using System.Xml.Serialization;
    using System.ComponentModel.DataAnnotations;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("CarrierType", Namespace = "http://www.e2b.no/XMLSchema")]
    [DescriptionAttribute("For seafreight shipname. for airfreight flightnumber. For train id for route.")]
    public class CarrierType
    {
        [XmlTextAttribute()]
        public string Value
        { get; set; }

        [RequiredAttribute()]
        [XmlAttributeAttribute("typeCarrier")]
        public string TypeCarrier
        { get; set; }

        [XmlAttributeAttribute("callsign")]
        public string Callsign
        { get; set; }

        [XmlAttributeAttribute("vesselType")]
        public string VesselType
        { get; set; }

        [XmlAttributeAttribute("nameCoded")]
        public string NameCoded
        { get; set; }
    }
}
