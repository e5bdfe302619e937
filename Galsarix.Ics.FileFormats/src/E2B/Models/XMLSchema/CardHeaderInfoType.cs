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
    [XmlTypeAttribute("CardHeaderInfoType", Namespace = "http://www.e2b.no/XMLSchema")]
    [DescriptionAttribute("SubType - Card-Header Information")]
    public class CardHeaderInfoType
    {
        [RequiredAttribute()]
        [XmlElementAttribute("CardNumber")]
        public string CardNumber
        { get; set; }

        [RequiredAttribute()]
        [XmlElementAttribute("Company")]
        public string Company
        { get; set; }

        [XmlElementAttribute("FromDate", DataType = "date")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public DateTime FromDateValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool FromDateValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public DateTime? FromDate
        {
            get
            {
                if (this.FromDateValueSpecified)
                {
                    return this.FromDateValue;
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
                    this.FromDateValue = default(System.DateTime);
                }
                else
                {
                    this.FromDateValue = ((System.DateTime)(value));
                }
                this.FromDateValueSpecified = (value != null);
            }
        }

        [XmlElementAttribute("ToDate", DataType = "date")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public DateTime ToDateValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool ToDateValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public DateTime? ToDate
        {
            get
            {
                if (this.ToDateValueSpecified)
                {
                    return this.ToDateValue;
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
                    this.ToDateValue = default(System.DateTime);
                }
                else
                {
                    this.ToDateValue = ((System.DateTime)(value));
                }
                this.ToDateValueSpecified = (value != null);
            }
        }

        [XmlElementAttribute("Balance")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public decimal BalanceValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool BalanceValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public decimal? Balance
        {
            get
            {
                if (this.BalanceValueSpecified)
                {
                    return this.BalanceValue;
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
                    this.BalanceValue = default(decimal);
                }
                else
                {
                    this.BalanceValue = ((decimal)(value));
                }
                this.BalanceValueSpecified = (value != null);
            }
        }

        [XmlElementAttribute("PaymentsInPeriod")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public decimal PaymentsInPeriodValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool PaymentsInPeriodValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public decimal? PaymentsInPeriod
        {
            get
            {
                if (this.PaymentsInPeriodValueSpecified)
                {
                    return this.PaymentsInPeriodValue;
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
                    this.PaymentsInPeriodValue = default(decimal);
                }
                else
                {
                    this.PaymentsInPeriodValue = ((decimal)(value));
                }
                this.PaymentsInPeriodValueSpecified = (value != null);
            }
        }

        [XmlElementAttribute("PaymentsInPeriodDetails")]
        public PaymentsInPeriodDetailsType PaymentsInPeriodDetails
        { get; set; }

        [XmlElementAttribute("TransactionsInPeriod")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public decimal TransactionsInPeriodValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool TransactionsInPeriodValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public decimal? TransactionsInPeriod
        {
            get
            {
                if (this.TransactionsInPeriodValueSpecified)
                {
                    return this.TransactionsInPeriodValue;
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
                    this.TransactionsInPeriodValue = default(decimal);
                }
                else
                {
                    this.TransactionsInPeriodValue = ((decimal)(value));
                }
                this.TransactionsInPeriodValueSpecified = (value != null);
            }
        }

        [XmlElementAttribute("OpenTransactions")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public decimal OpenTransactionsValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool OpenTransactionsValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public decimal? OpenTransactions
        {
            get
            {
                if (this.OpenTransactionsValueSpecified)
                {
                    return this.OpenTransactionsValue;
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
                    this.OpenTransactionsValue = default(decimal);
                }
                else
                {
                    this.OpenTransactionsValue = ((decimal)(value));
                }
                this.OpenTransactionsValueSpecified = (value != null);
            }
        }

        [XmlElementAttribute("OpenTransactionsDetails")]
        public OpenTransactionsDetailsType OpenTransactionsDetails
        { get; set; }

        [XmlElementAttribute("AmountToPay")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public decimal AmountToPayValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool AmountToPayValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public decimal? AmountToPay
        {
            get
            {
                if (this.AmountToPayValueSpecified)
                {
                    return this.AmountToPayValue;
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
                    this.AmountToPayValue = default(decimal);
                }
                else
                {
                    this.AmountToPayValue = ((decimal)(value));
                }
                this.AmountToPayValueSpecified = (value != null);
            }
        }

        [XmlElementAttribute("MinimumPayment")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public decimal MinimumPaymentValue
        { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool MinimumPaymentValueSpecified
        { get; set; }

        [XmlIgnoreAttribute()]
        public decimal? MinimumPayment
        {
            get
            {
                if (this.MinimumPaymentValueSpecified)
                {
                    return this.MinimumPaymentValue;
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
                    this.MinimumPaymentValue = default(decimal);
                }
                else
                {
                    this.MinimumPaymentValue = ((decimal)(value));
                }
                this.MinimumPaymentValueSpecified = (value != null);
            }
        }

        [XmlAttributeAttribute("MessageVersion")]
        public string MessageVersion
        { get; set; }
    }
}
