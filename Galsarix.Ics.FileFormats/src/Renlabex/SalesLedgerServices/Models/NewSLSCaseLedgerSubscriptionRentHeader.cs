#pragma warning disable 1591

namespace Galsarix.Ics.FileFormats.Renlabex.SalesLedgerServices.Models {
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using Galsarix.Ics.Library;
using System.Globalization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("NewSLSCaseLedgerSetLedgerSubscriptionSetRentHeader", AnonymousType=true)]
    public class NewSLSCaseLedgerSubscriptionRentHeader {
        
        [System.Xml.Serialization.XmlElementAttribute("RentRow")]
        [Required]
        public List<NewSLSCaseLedgerSubscriptionRentRow> RentRow { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("ContractNumber")]
        [MaxLength(20)]
        public string ContractNumber { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("CustomerNumber")]
        [MinLength(1)]
        [MaxLength(20)]
        [Required]
        public string CustomerNumber { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Description1")]
        [MinLength(1)]
        [MaxLength(60)]
        [Required]
        public string Description1 { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Description2")]
        [MaxLength(60)]
        public string Description2 { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Description3")]
        [MaxLength(60)]
        public string Description3 { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Description4")]
        [MaxLength(60)]
        public string Description4 { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Description5")]
        [MaxLength(60)]
        public string Description5 { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Reference")]
        [MaxLength(60)]
        public string Reference { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("SalesNumber")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long SalesNumberValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool SalesNumberValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? SalesNumber {
            get => SalesNumberValueSpecified ? (long?)SalesNumberValue : null;
            set {
                SalesNumberValue = value.GetValueOrDefault();
                SalesNumberValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("SearchField")]
        [MinLength(1)]
        [MaxLength(20)]
        [Required]
        public string SearchField { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("PrintContract")]
        [RegularExpression("Y|N")]
        [MaxLength(1)]
        public string PrintContract { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("FirstRun")]
        [RegularExpression("12|11|10|9|8|7|6|5|4|3|2|1")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long FirstRunValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool FirstRunValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? FirstRun {
            get => FirstRunValueSpecified ? (long?)FirstRunValue : null;
            set {
                FirstRunValue = value.GetValueOrDefault();
                FirstRunValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("CostCentre")]
        [MaxLength(10)]
        public string CostCentre { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("ContractDate", DataType="date")]
        [Required]
        public System.DateTime ContractDate { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("FirstSubscriptionDate", DataType="date")]
        [Required]
        public System.DateTime FirstSubscriptionDate { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("SecondSubscriptionDate", DataType="date")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public System.DateTime SecondSubscriptionDateValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool SecondSubscriptionDateValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? SecondSubscriptionDate {
            get => SecondSubscriptionDateValueSpecified ? (System.DateTime?)SecondSubscriptionDateValue : null;
            set {
                SecondSubscriptionDateValue = value.GetValueOrDefault();
                SecondSubscriptionDateValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("FromPeriod", DataType="date")]
        [Required]
        public System.DateTime FromPeriod { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("PaymentTerms1")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long PaymentTerms1Value { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool PaymentTerms1ValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? PaymentTerms1 {
            get => PaymentTerms1ValueSpecified ? (long?)PaymentTerms1Value : null;
            set {
                PaymentTerms1Value = value.GetValueOrDefault();
                PaymentTerms1ValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("PaymentTerms2")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long PaymentTerms2Value { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool PaymentTerms2ValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? PaymentTerms2 {
            get => PaymentTerms2ValueSpecified ? (long?)PaymentTerms2Value : null;
            set {
                PaymentTerms2Value = value.GetValueOrDefault();
                PaymentTerms2ValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("CurrencyCode")]
        [MinLength(3)]
        [MaxLength(3)]
        [Required]
        public string CurrencyCode { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("CreditTime")]
        [Required]
        public long CreditTime { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Periodicity")]
        [RegularExpression("1|3|6|12")]
        [Required]
        public long Periodicity { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("EntryFee")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string EntryFeeValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool EntryFeeValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? EntryFee {
            get => EntryFeeValueSpecified ? (decimal?)EntryFeeValue.ToDecimalNullable(CultureInfo.InvariantCulture) : null;
            set {
                EntryFeeValue = value?.ToString("0.00", CultureInfo.InvariantCulture);
                EntryFeeValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("VATCodeEntryFee")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long VATCodeEntryFeeValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool VATCodeEntryFeeValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? VATCodeEntryFee {
            get => VATCodeEntryFeeValueSpecified ? (long?)VATCodeEntryFeeValue : null;
            set {
                VATCodeEntryFeeValue = value.GetValueOrDefault();
                VATCodeEntryFeeValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("CodingEntryFee")]
        [MaxLength(20)]
        public string CodingEntryFee { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("SubscriptionFee")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string SubscriptionFeeValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool SubscriptionFeeValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? SubscriptionFee {
            get => SubscriptionFeeValueSpecified ? (decimal?)SubscriptionFeeValue.ToDecimalNullable(CultureInfo.InvariantCulture) : null;
            set {
                SubscriptionFeeValue = value?.ToString("0.00", CultureInfo.InvariantCulture);
                SubscriptionFeeValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("VATCodeAdviceFee")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long VATCodeAdviceFeeValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool VATCodeAdviceFeeValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? VATCodeAdviceFee {
            get => VATCodeAdviceFeeValueSpecified ? (long?)VATCodeAdviceFeeValue : null;
            set {
                VATCodeAdviceFeeValue = value.GetValueOrDefault();
                VATCodeAdviceFeeValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("CodingAdviceFee")]
        [MaxLength(20)]
        public string CodingAdviceFee { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("CodingXCharges")]
        [MaxLength(30)]
        public string CodingXCharges { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("VATCodeXCharges")]
        [MaxLength(1)]
        public string VATCodeXCharges { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("AmountXCharges")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string AmountXChargesValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool AmountXChargesValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? AmountXCharges {
            get => AmountXChargesValueSpecified ? (decimal?)AmountXChargesValue.ToDecimalNullable(CultureInfo.InvariantCulture) : null;
            set {
                AmountXChargesValue = value?.ToString("0.00", CultureInfo.InvariantCulture);
                AmountXChargesValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("EndDate", DataType="date")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public System.DateTime EndDateValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool EndDateValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? EndDate {
            get => EndDateValueSpecified ? (System.DateTime?)EndDateValue : null;
            set {
                EndDateValue = value.GetValueOrDefault();
                EndDateValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("DueDate", DataType="date")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public System.DateTime DueDateValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool DueDateValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? DueDate {
            get => DueDateValueSpecified ? (System.DateTime?)DueDateValue : null;
            set {
                DueDateValue = value.GetValueOrDefault();
                DueDateValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("AccountingDate", DataType="date")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public System.DateTime AccountingDateValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool AccountingDateValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? AccountingDate {
            get => AccountingDateValueSpecified ? (System.DateTime?)AccountingDateValue : null;
            set {
                AccountingDateValue = value.GetValueOrDefault();
                AccountingDateValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("DepositOrCommitment")]
        [MaxLength(1)]
        public string DepositOrCommitment { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("TargetRentAmount")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string TargetRentAmountValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool TargetRentAmountValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? TargetRentAmount {
            get => TargetRentAmountValueSpecified ? (decimal?)TargetRentAmountValue.ToDecimalNullable(CultureInfo.InvariantCulture) : null;
            set {
                TargetRentAmountValue = value?.ToString("0.00", CultureInfo.InvariantCulture);
                TargetRentAmountValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("NewTargetRentAmount")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string NewTargetRentAmountValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool NewTargetRentAmountValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? NewTargetRentAmount {
            get => NewTargetRentAmountValueSpecified ? (decimal?)NewTargetRentAmountValue.ToDecimalNullable(CultureInfo.InvariantCulture) : null;
            set {
                NewTargetRentAmountValue = value?.ToString("0.00", CultureInfo.InvariantCulture);
                NewTargetRentAmountValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("NewTargetRentDate", DataType="date")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public System.DateTime NewTargetRentDateValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool NewTargetRentDateValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? NewTargetRentDate {
            get => NewTargetRentDateValueSpecified ? (System.DateTime?)NewTargetRentDateValue : null;
            set {
                NewTargetRentDateValue = value.GetValueOrDefault();
                NewTargetRentDateValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("NextRun")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long NextRunValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool NextRunValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? NextRun {
            get => NextRunValueSpecified ? (long?)NextRunValue : null;
            set {
                NextRunValue = value.GetValueOrDefault();
                NextRunValueSpecified = value != null;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("SendNotDueInvDirectlyDC")]
        [MaxLength(1)]
        public string SendNotDueInvDirectlyDC { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("ReferenceNo")]
        [MaxLength(20)]
        public string ReferenceNo { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("FixedDueDate")]
        [MaxLength(2)]
        public string FixedDueDate { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("ContractEndDate", DataType="date")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public System.DateTime ContractEndDateValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ContractEndDateValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? ContractEndDate {
            get => ContractEndDateValueSpecified ? (System.DateTime?)ContractEndDateValue : null;
            set {
                ContractEndDateValue = value.GetValueOrDefault();
                ContractEndDateValueSpecified = value != null;
            }
        }
    }
}

#pragma warning restore 1591
