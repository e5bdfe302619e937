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
    [XmlTypeAttribute("cargoCarrierType", Namespace = "http://www.e2b.no/XMLSchema")]
    public class CargoCarrierType
    {
        [RequiredAttribute()]
        [XmlElementAttribute("TypeText")]
        [DescriptionAttribute("Typical carriertypes for seafreight are: Rodtrain Semitrailer Trailer Container Swapbody Groupage Pallet etc.")]
        public string TypeText
        { get; set; }

        [XmlElementAttribute("TypeCoded")]
        public TypeCodedType TypeCoded
        { get; set; }

        [XmlElementAttribute("RegistrationNumber")]
        public string RegistrationNumber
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

        [XmlElementAttribute("SealReference")]
        public string SealReference
        { get; set; }
    }
}
