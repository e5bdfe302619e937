namespace Galsarix.Ics.FileFormats.Renlabex.SalesLedgerServices.Models
{
    using System;
    using System.Xml.Serialization;
    using Galsarix.Ics.Library;
    using System.Globalization;
    using System.ComponentModel.DataAnnotations;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("NewSLSCaseLedgerSetLedgerInvoiceSetInvoiceInvoiceHeaderFee", AnonymousType=true)]
    public class NewSLSCaseLedgerInvoiceHeaderFee
    {
        [MinLength(1)]
        [MaxLength(50)]
        [RegularExpression("InvoiceFee|ReminderFee|DelayedPaymentFee")]
        [Required]
        [XmlAttribute("TransactionType")]
        public string TransactionType
        {
            get;
            set;
        }

        [RegularExpression(@"(-?[0-9]{1,16}\.[0-9]{2,2})?")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [XmlAttribute("Amount")]
        public string AmountValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.Boolean AmountValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.Decimal> Amount
        {
            get
            {
                return AmountValueSpecified ? AmountValue.ToDecimalNullable(CultureInfo.InvariantCulture) : (System.Nullable<System.Decimal>)null;
            }
            set
            {
                AmountValue = value != null ? value.Value.ToString("0.00", CultureInfo.InvariantCulture) : null;
                AmountValueSpecified = value != null;
            }
        }

        [RegularExpression(@"(-?[0-9]{1,16}\.[0-9]{2,2})?")]
        [Required]
        [XmlAttribute("RemainAmount")]
        public string RemainderAmount
        {
            get;
            set;
        }

        [Required]
        [XmlAttribute("Date", DataType="date")]
        public System.DateTime Date
        {
            get;
            set;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [XmlAttribute("OriginInvoiceNo")]
        public string OriginInvoiceNoValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.Boolean OriginInvoiceNoValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.Decimal> OriginInvoiceNo
        {
            get
            {
                return OriginInvoiceNoValueSpecified ? OriginInvoiceNoValue.ToDecimalNullable(CultureInfo.InvariantCulture) : (System.Nullable<System.Decimal>)null;
            }
            set
            {
                OriginInvoiceNoValue = value != null ? value.Value.ToString("0.00", CultureInfo.InvariantCulture) : null;
                OriginInvoiceNoValueSpecified = value != null;
            }
        }
    }
}
