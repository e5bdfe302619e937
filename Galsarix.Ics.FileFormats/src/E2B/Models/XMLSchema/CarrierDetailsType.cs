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
    [XmlTypeAttribute("CarrierDetailsType", Namespace = "http://www.e2b.no/XMLSchema")]
    public class CarrierDetailsType : IInitAtt
    {
        [XmlIgnoreAttribute()]
        private Collection<FreightType> _freight;

        [RequiredAttribute()]
        [XmlElementAttribute("CommonCarrier")]
        public CarrierType CommonCarrier
        { get; set; }

        [RequiredAttribute()]
        [XmlElementAttribute("Destinations")]
        public DestinationType Destinations
        { get; set; }

        [RequiredAttribute()]
        [XmlElementAttribute("Freight")]
        public Collection<FreightType> Freight
        {
            get
            {
                return this._freight;
            }
            set
            {
                this._freight = value;
            }
        }

        [XmlAttributeAttribute("issueDate", DataType = "date")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public DateTime IssueDateValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool IssueDateValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public DateTime? IssueDate
        {
            get
            {
                if (this.IssueDateValueSpecified)
                {
                    return this.IssueDateValue;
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
                    this.IssueDateValue = default(System.DateTime);
                }
                else
                {
                    this.IssueDateValue = ((System.DateTime)(value));
                }
                this.IssueDateValueSpecified = (value != null);
            }
        }

        [XmlAttributeAttribute("issuedBy")]
        public string IssuedBy
        { get; set; }

        [XmlAttributeAttribute("language")]
        public string Language
        { get; set; }

        [XmlAttributeAttribute("MessageVersion")]
        public string MessageVersion
        { get; set; }
    }
}
