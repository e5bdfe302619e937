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
    [XmlTypeAttribute("cargoType", Namespace = "http://www.e2b.no/XMLSchema")]
    public class CargoType
    {
        [XmlElementAttribute("TypeText")]
        [DescriptionAttribute("Typical cargotypes are: Pallet box etc.")]
        public string TypeText
        { get; set; }

        [XmlElementAttribute("TypeCoded")]
        public TypeCodedType TypeCoded
        { get; set; }

        [XmlElementAttribute("Identifier")]
        public string Identifier
        { get; set; }

        [XmlElementAttribute("Information")]
        public string Information
        { get; set; }

        [XmlElementAttribute("Length")]
        public LengthType Length
        { get; set; }

        [XmlElementAttribute("Height")]
        public LengthType Height
        { get; set; }

        [XmlElementAttribute("Volume")]
        public VolumeType Volume
        { get; set; }

        [RequiredAttribute()]
        [XmlElementAttribute("Weight")]
        public WeightType Weight
        { get; set; }
    }
}
