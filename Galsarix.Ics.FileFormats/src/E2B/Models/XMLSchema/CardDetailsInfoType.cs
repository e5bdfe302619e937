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
    [XmlTypeAttribute("CardDetailsInfoType", Namespace = "http://www.e2b.no/XMLSchema")]
    [DescriptionAttribute("SubType - Card-details")]
    public class CardDetailsInfoType
    {
        [XmlElementAttribute("CardNumber")]
        public string CardNumber
        { get; set; }

        [XmlElementAttribute("CardHolderName")]
        public string CardHolderName
        { get; set; }

        [XmlElementAttribute("TransactionDate", DataType = "date")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public DateTime TransactionDateValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool TransactionDateValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public DateTime? TransactionDate
        {
            get
            {
                if (this.TransactionDateValueSpecified)
                {
                    return this.TransactionDateValue;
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
                    this.TransactionDateValue = default(System.DateTime);
                }
                else
                {
                    this.TransactionDateValue = ((System.DateTime)(value));
                }
                this.TransactionDateValueSpecified = (value != null);
            }
        }

        [XmlElementAttribute("NumberOfLines")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long NumberOfLinesValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool NumberOfLinesValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public long? NumberOfLines
        {
            get
            {
                if (this.NumberOfLinesValueSpecified)
                {
                    return this.NumberOfLinesValue;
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
                    this.NumberOfLinesValue = default(long);
                }
                else
                {
                    this.NumberOfLinesValue = ((long)(value));
                }
                this.NumberOfLinesValueSpecified = (value != null);
            }
        }

        [XmlElementAttribute("TransactionReferences")]
        public TransactionReferencesType TransactionReferences
        { get; set; }
    }
}
