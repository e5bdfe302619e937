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
    [XmlTypeAttribute("CarHireType", Namespace = "http://www.e2b.no/XMLSchema")]
    [DescriptionAttribute("SubType - CarHire-details")]
    public class CarHireType
    {
        [XmlElementAttribute("HiredBy")]
        public string HiredBy
        { get; set; }

        [XmlElementAttribute("CarType")]
        public string CarType
        { get; set; }

        [XmlElementAttribute("RegistrationNumber")]
        public string RegistrationNumber
        { get; set; }

        [XmlElementAttribute("NumberOfDoors")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long NumberOfDoorsValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool NumberOfDoorsValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public long? NumberOfDoors
        {
            get
            {
                if (this.NumberOfDoorsValueSpecified)
                {
                    return this.NumberOfDoorsValue;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.NumberOfDoorsValue = default(long);
                }
                else
                {
                    this.NumberOfDoorsValue = ((long)(value));
                }
                this.NumberOfDoorsValueSpecified = (value != null);
            }
        }

        [XmlElementAttribute("KilometerOut")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long KilometerOutValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool KilometerOutValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public long? KilometerOut
        {
            get
            {
                if (this.KilometerOutValueSpecified)
                {
                    return this.KilometerOutValue;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.KilometerOutValue = default(long);
                }
                else
                {
                    this.KilometerOutValue = ((long)(value));
                }
                this.KilometerOutValueSpecified = (value != null);
            }
        }

        [XmlElementAttribute("KilometerIn")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long KilometerInValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool KilometerInValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public long? KilometerIn
        {
            get
            {
                if (this.KilometerInValueSpecified)
                {
                    return this.KilometerInValue;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.KilometerInValue = default(long);
                }
                else
                {
                    this.KilometerInValue = ((long)(value));
                }
                this.KilometerInValueSpecified = (value != null);
            }
        }

        [XmlElementAttribute("DistanceDriven")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long DistanceDrivenValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool DistanceDrivenValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public long? DistanceDriven
        {
            get
            {
                if (this.DistanceDrivenValueSpecified)
                {
                    return this.DistanceDrivenValue;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    this.DistanceDrivenValue = default(long);
                }
                else
                {
                    this.DistanceDrivenValue = ((long)(value));
                }
                this.DistanceDrivenValueSpecified = (value != null);
            }
        }

        [XmlElementAttribute("PickedFromStation")]
        public string PickedFromStation
        { get; set; }

        [XmlElementAttribute("ReturnedToStation")]
        public string ReturnedToStation
        { get; set; }
    }
}
