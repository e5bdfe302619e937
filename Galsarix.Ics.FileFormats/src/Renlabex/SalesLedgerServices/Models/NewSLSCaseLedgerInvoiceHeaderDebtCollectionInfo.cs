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
    [System.Xml.Serialization.XmlTypeAttribute("NewSLSCaseLedgerSetLedgerInvoiceSetInvoiceInvoiceHeaderDCInfo", AnonymousType=true)]
    public class NewSLSCaseLedgerInvoiceHeaderDebtCollectionInfo
    {
        [MaxLength(20)]
        [XmlAttribute("SearchInfo")]
        public string SearchInfo
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info1")]
        public string Info1
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info2")]
        public string Info2
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info3")]
        public string Info3
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info4")]
        public string Info4
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info5")]
        public string Info5
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info6")]
        public string Info6
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info7")]
        public string Info7
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info8")]
        public string Info8
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info9")]
        public string Info9
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info10")]
        public string Info10
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info11")]
        public string Info11
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info12")]
        public string Info12
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info13")]
        public string Info13
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info14")]
        public string Info14
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info15")]
        public string Info15
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info16")]
        public string Info16
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info17")]
        public string Info17
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info18")]
        public string Info18
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info19")]
        public string Info19
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("Info20")]
        public string Info20
        {
            get;
            set;
        }

        [MaxLength(60)]
        [XmlAttribute("ClaimRelatesTo")]
        public string ClaimRelatesTo
        {
            get;
            set;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [XmlAttribute("EndDate", DataType="date")]
        public System.DateTime EndDateValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.Boolean EndDateValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> EndDate
        {
            get
            {
                return EndDateValueSpecified ? EndDateValue : (System.Nullable<System.DateTime>)null;
            }
            set
            {
                EndDateValue = value.GetValueOrDefault();
                EndDateValueSpecified = value != null;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [XmlAttribute("DueDate", DataType="date")]
        public System.DateTime DueDateValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.Boolean DueDateValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> DueDate
        {
            get
            {
                return DueDateValueSpecified ? DueDateValue : (System.Nullable<System.DateTime>)null;
            }
            set
            {
                DueDateValue = value.GetValueOrDefault();
                DueDateValueSpecified = value != null;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [XmlAttribute("TargetRentAmount")]
        public string TargetRentAmountValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.Boolean TargetRentAmountValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.Decimal> TargetRentAmount
        {
            get
            {
                return TargetRentAmountValueSpecified ? TargetRentAmountValue.ToDecimalNullable(CultureInfo.InvariantCulture) : (System.Nullable<System.Decimal>)null;
            }
            set
            {
                TargetRentAmountValue = value != null ? value.Value.ToString(CultureInfo.InvariantCulture) : null;
                TargetRentAmountValueSpecified = value != null;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [XmlAttribute("NewTargetRentAmount")]
        public string NewTargetRentAmountValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.Boolean NewTargetRentAmountValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.Decimal> NewTargetRentAmount
        {
            get
            {
                return NewTargetRentAmountValueSpecified ? NewTargetRentAmountValue.ToDecimalNullable(CultureInfo.InvariantCulture) : (System.Nullable<System.Decimal>)null;
            }
            set
            {
                NewTargetRentAmountValue = value != null ? value.Value.ToString("0.00", CultureInfo.InvariantCulture) : null;
                NewTargetRentAmountValueSpecified = value != null;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [XmlAttribute("NewTargetRentDate", DataType="date")]
        public System.DateTime NewTargetRentDateValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.Boolean NewTargetRentDateValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> NewTargetRentDate
        {
            get
            {
                return NewTargetRentDateValueSpecified ? NewTargetRentDateValue : (System.Nullable<System.DateTime>)null;
            }
            set
            {
                NewTargetRentDateValue = value.GetValueOrDefault();
                NewTargetRentDateValueSpecified = value != null;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [XmlAttribute("ContractEndDate", DataType="date")]
        public System.DateTime ContractEndDateValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.Boolean ContractEndDateValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> ContractEndDate
        {
            get
            {
                return ContractEndDateValueSpecified ? ContractEndDateValue : (System.Nullable<System.DateTime>)null;
            }
            set
            {
                ContractEndDateValue = value.GetValueOrDefault();
                ContractEndDateValueSpecified = value != null;
            }
        }
    }
}
