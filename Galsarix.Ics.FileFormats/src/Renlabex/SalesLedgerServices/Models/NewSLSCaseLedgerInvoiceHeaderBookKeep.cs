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
    [System.Xml.Serialization.XmlTypeAttribute("NewSLSCaseLedgerSetLedgerInvoiceSetInvoiceInvoiceHeaderBookKeep", AnonymousType=true)]
    public class NewSLSCaseLedgerInvoiceHeaderBookKeep
    {
        [MinLength(3)]
        [MaxLength(3)]
        [RegularExpression("INV|PAY|INT")]
        [Required]
        [XmlAttribute("TransactionType")]
        public string TransactionType
        {
            get;
            set;
        }

        [Required]
        [XmlAttribute("BookingDate", DataType="date")]
        public System.DateTime BookingDate
        {
            get;
            set;
        }

        [MaxLength(20)]
        [Required]
        [XmlAttribute("CodingNo")]
        public string CodingNo
        {
            get;
            set;
        }

        [MaxLength(10)]
        [XmlAttribute("CostCentre")]
        public string CostCentre
        {
            get;
            set;
        }

        [MaxLength(10)]
        [XmlAttribute("CostUnit")]
        public string CostUnit
        {
            get;
            set;
        }

        [MaxLength(20)]
        [XmlAttribute("ProjectNo")]
        public string ProjectNo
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

        [MinLength(1)]
        [MaxLength(1)]
        [RegularExpression("D|C")]
        [XmlAttribute("EntrySide")]
        public string EntrySide
        {
            get;
            set;
        }

        [MaxLength(2)]
        [XmlAttribute("EntryType")]
        public string EntryType
        {
            get;
            set;
        }
    }
}
