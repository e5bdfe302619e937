namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    using System.Xml.Serialization;
    using System.ComponentModel.DataAnnotations;
    using System.Collections.ObjectModel;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("carFreightType", Namespace = "http://www.e2b.no/XMLSchema")]
    public class CarFreightType
    {
        [XmlIgnoreAttribute()]
        private Collection<CarModelType> _carModel;

        [RequiredAttribute()]
        [XmlElementAttribute("TypeText")]
        [DescriptionAttribute("Typical types are: Car Chassie Caravan Campingcar etc.")]
        public string TypeText
        { get; set; }

        [XmlElementAttribute("TypeCoded")]
        public TypeCodedType TypeCoded
        { get; set; }

        [XmlElementAttribute("MarkName")]
        [DescriptionAttribute("Mark is typically Ford, Opel, Skoda etc")]
        public string MarkName
        { get; set; }

        [RequiredAttribute()]
        [XmlElementAttribute("NumberOfMark")]
        [DescriptionAttribute("Total number of cars on this freight")]
        public long NumberOfMark
        { get; set; }

        [XmlElementAttribute("CarModel")]
        [DescriptionAttribute("Subelement for carmodel")]
        public Collection<CarModelType> CarModel
        {
            get
            {
                return this._carModel;
            }
            set
            {
                this._carModel = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool CarModelSpecified
        {
            get
            {
                return ((this.CarModel != null) 
                            && (this.CarModel.Count != 0));
            }
        }

        [XmlElementAttribute("TotalWeight")]
        [DescriptionAttribute("Total weight of all cars on this position")]
        public WeightType TotalWeight
        { get; set; }
    }
}
