namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    using System.Collections.ObjectModel;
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
    [XmlTypeAttribute("carModelType", Namespace = "http://www.e2b.no/XMLSchema")]
    public class CarModelType
    {
        [XmlIgnoreAttribute()]
        private Collection<string> _chassieNumber;

        [RequiredAttribute()]
        [XmlElementAttribute("ModelName")]
        [DescriptionAttribute("Model of car is typically Focus, Golf, Vectra etc")]
        public string ModelName
        { get; set; }

        [RequiredAttribute()]
        [XmlElementAttribute("NumberOfModel")]
        [DescriptionAttribute("Number of model on this position")]
        public long NumberOfModel
        { get; set; }

        [XmlElementAttribute("UnitLength")]
        [DescriptionAttribute("If identical lenght of one unit")]
        public LengthType UnitLength
        { get; set; }

        [XmlElementAttribute("UnitWeight")]
        [DescriptionAttribute("If identical weight of one unit")]
        public WeightType UnitWeight
        { get; set; }

        [XmlElementAttribute("TotalWeight")]
        [DescriptionAttribute("Total weight of all cars defined by this model")]
        public WeightType TotalWeight
        { get; set; }

        [XmlElementAttribute("ChassieNumber")]
        public Collection<string> ChassieNumber
        {
            get
            {
                return this._chassieNumber;
            }
            set
            {
                this._chassieNumber = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool ChassieNumberSpecified
        {
            get
            {
                return ((this.ChassieNumber != null) 
                            && (this.ChassieNumber.Count != 0));
            }
        }
    }
}
