namespace Galsarix.Ics.FileFormats.Renlabex.SalesLedgerServices.Models
{
    #pragma warning disable // Disable all warnings

    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Xml;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Galsarix.Ics.Contracts;
    using System.ComponentModel.DataAnnotations;
    using Galsarix.Ics.Library;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlType("NewSLSCaseLedgerSetLedgerSubscriptionSetChangePartPaymentHeader", AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class NewSLSCaseLedgerSubscriptionChangePartPaymentHeader {
        
        [RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("ChangePartPaymentRow")]
        public List<NewSLSCaseLedgerSubscriptionChangePartPaymentRow> ChangePartPaymentRow {
            get;
            set;
        }
        
        [MaxLengthAttribute(20)]
        [RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("ContractNumber")]
        public string ContractNumber {
            get;
            set;
        }
        
        [MinLengthAttribute(1)]
        [MaxLengthAttribute(20)]
        [System.Xml.Serialization.XmlAttributeAttribute("CustomerNumber")]
        public string CustomerNumber {
            get;
            set;
        }

        [MinLengthAttribute(1)]
        [MaxLengthAttribute(60)]
        [System.Xml.Serialization.XmlAttributeAttribute("Description1")]
        public string Description1 {
            get;
            set;
        }
        
        [MaxLengthAttribute(60)]
        [System.Xml.Serialization.XmlAttributeAttribute("Description2")]
        public string Description2 {
            get;
            set;
        }
        
        [MaxLengthAttribute(60)]
        [System.Xml.Serialization.XmlAttributeAttribute("Description3")]
        public string Description3 {
            get;
            set;
        }
        
        [MaxLengthAttribute(60)]
        [System.Xml.Serialization.XmlAttributeAttribute("Description4")]
        public string Description4 {
            get;
            set;
        }
        
        [MaxLengthAttribute(60)]
        [System.Xml.Serialization.XmlAttributeAttribute("Description5")]
        public string Description5 {
            get;
            set;
        }
        
        [MaxLengthAttribute(60)]
        [System.Xml.Serialization.XmlAttributeAttribute("Reference")]
        public string Reference {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("SalesNumber")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long SalesNumberValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool SalesNumberValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? SalesNumber {
            get {
                if (!SalesNumberValueSpecified)
                    return null;
                
                return SalesNumberValue;
            }
            set {
                SalesNumberValue = value.GetValueOrDefault();
                SalesNumberValueSpecified = value.HasValue;
            }
        }

        [MinLengthAttribute(1)]
        [MaxLengthAttribute(20)]
        [System.Xml.Serialization.XmlAttributeAttribute("SearchField")]
        public string SearchField {
            get;
            set;
        }
        
        [MaxLengthAttribute(1)]
        [RegularExpressionAttribute(@"Y|N")]
        [System.Xml.Serialization.XmlAttributeAttribute("PrintContract")]
        public string PrintContract {
            get;
            set;
        }
        
        [RegularExpressionAttribute(@"12|11|10|9|8|7|6|5|4|3|2|1")]
        [System.Xml.Serialization.XmlAttributeAttribute("FirstRun")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long FirstRunValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool FirstRunValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? FirstRun {
            get {
                if (!FirstRunValueSpecified)
                    return null;
                
                return FirstRunValue;
            }
            set {
                FirstRunValue = value.GetValueOrDefault();
                FirstRunValueSpecified = value.HasValue;
            }
        }

        [MaxLengthAttribute(10)]
        [System.Xml.Serialization.XmlAttributeAttribute("CostCentre")]
        public string CostCentre {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("ContractDate", DataType="date")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public System.DateTime ContractDateValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool ContractDateValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? ContractDate {
            get {
                if (!ContractDateValueSpecified)
                    return null;
                
                return ContractDateValue;
            }
            set {
                ContractDateValue = value.GetValueOrDefault();
                ContractDateValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("FirstSubscriptionDate", DataType="date")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public System.DateTime FirstSubscriptionDateValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool FirstSubscriptionDateValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? FirstSubscriptionDate {
            get {
                if (!FirstSubscriptionDateValueSpecified)
                    return null;
                
                return FirstSubscriptionDateValue;
            }
            set {
                FirstSubscriptionDateValue = value.GetValueOrDefault();
                FirstSubscriptionDateValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("SecondSubscriptionDate", DataType="date")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public System.DateTime SecondSubscriptionDateValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool SecondSubscriptionDateValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? SecondSubscriptionDate {
            get {
                if (!SecondSubscriptionDateValueSpecified)
                    return null;

                return SecondSubscriptionDateValue;
            }
            set {
                SecondSubscriptionDateValue = value.GetValueOrDefault();
                SecondSubscriptionDateValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("FromPeriod", DataType="date")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public System.DateTime FromPeriodValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool FromPeriodValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? FromPeriod {
            get {
                if (!FromPeriodValueSpecified)
                    return null;
                
                return FromPeriodValue;
            }
            set {
                FromPeriodValue = value.GetValueOrDefault();
                FromPeriodValueSpecified = value.HasValue;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("PaymentTerms1")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long PaymentTerms1Value {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool PaymentTerms1ValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? PaymentTerms1 {
            get {
                if (!PaymentTerms1ValueSpecified)
                    return null;
                
                return PaymentTerms1Value;
            }
            set {
                PaymentTerms1Value = value.GetValueOrDefault();
                PaymentTerms1ValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("PaymentTerms2")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long PaymentTerms2Value {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool PaymentTerms2ValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? PaymentTerms2 {
            get {
                if (!PaymentTerms2ValueSpecified)
                    return null;
                
                return PaymentTerms2Value;
            }
            set {
                PaymentTerms2Value = value.GetValueOrDefault();
                PaymentTerms2ValueSpecified = value.HasValue;
            }
        }

        [MinLengthAttribute(3)]
        [MaxLengthAttribute(3)]
        [System.Xml.Serialization.XmlAttributeAttribute("CurrencyCode")]
        public string CurrencyCode {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("CreditTime")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long CreditTimeValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool CreditTimeValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? CreditTime {
            get {
                if (!CreditTimeValueSpecified)
                    return null;
                
                return CreditTimeValue;
            }
            set {
                CreditTimeValue = value.GetValueOrDefault();
                CreditTimeValueSpecified = value.HasValue;
            }
        }

        [RegularExpressionAttribute(@"1|3|6|12")]
        [System.Xml.Serialization.XmlAttributeAttribute("Periodicity")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long PeriodicityValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool PeriodicityValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? Periodicity {
            get {
                if (!PeriodicityValueSpecified)
                    return null; 
                
                return PeriodicityValue;
            }
            set {
                PeriodicityValue = value.GetValueOrDefault();
                PeriodicityValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EntryFee")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public string EntryFeeValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool EntryFeeValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? EntryFee {
            get {
                if (!EntryFeeValueSpecified)
                    return null;
                 
                return EntryFeeValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
            }
            set {
                EntryFeeValue = value.HasValue ? value.GetValueOrDefault().ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                EntryFeeValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("VATCodeEntryFee")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long VATCodeEntryFeeValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool VATCodeEntryFeeValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? VATCodeEntryFee {
            get {
                if (!VATCodeEntryFeeValueSpecified)
                    return null;
                
                return VATCodeEntryFeeValue;
            }
            set {
                VATCodeEntryFeeValue = value.GetValueOrDefault();
                VATCodeEntryFeeValueSpecified = value.HasValue;
            }
        }
        
        [MaxLengthAttribute(20)]
        [System.Xml.Serialization.XmlAttributeAttribute("CodingEntryFee")]
        public string CodingEntryFee {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("SubscriptionFee")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public string SubscriptionFeeValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool SubscriptionFeeValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? SubscriptionFee {
            get {
                if (!SubscriptionFeeValueSpecified)
                    return null; 
                
                return SubscriptionFeeValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
            }
            set {
                SubscriptionFeeValue = value.HasValue ? value.GetValueOrDefault().ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                SubscriptionFeeValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("VATCodeAdviceFee")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long VATCodeAdviceFeeValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool VATCodeAdviceFeeValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? VATCodeAdviceFee {
            get {
                if (!VATCodeAdviceFeeValueSpecified)
                    return null;
                
                return VATCodeAdviceFeeValue;
            }
            set {
                VATCodeAdviceFeeValue = value.GetValueOrDefault();
                VATCodeAdviceFeeValueSpecified = value.HasValue;
            }
        }
        
        [MaxLengthAttribute(20)]
        [System.Xml.Serialization.XmlAttributeAttribute("CodingAdviceFee")]
        public string CodingAdviceFee {
            get;
            set;
        }
        
        [RegularExpressionAttribute(@"1|2|3")]
        [System.Xml.Serialization.XmlAttributeAttribute("HandlingOfPartPayment")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long HandlingOfPartPaymentValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool HandlingOfPartPaymentValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? HandlingOfPartPayment {
            get {
                if (!HandlingOfPartPaymentValueSpecified)
                    return null; 
                
                return HandlingOfPartPaymentValue;
            }
            set {
                HandlingOfPartPaymentValue = value.GetValueOrDefault();
                HandlingOfPartPaymentValueSpecified = value.HasValue;
            }
        }

        [MinLengthAttribute(1)]
        [MaxLengthAttribute(1)]
        [RegularExpressionAttribute(@"P|A")]
        [System.Xml.Serialization.XmlAttributeAttribute("TypeOfInterest")]
        public string TypeOfInterest {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("InterestPartPayment")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public string InterestPartPaymentValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool InterestPartPaymentValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? InterestPartPayment {
            get {
                if (!InterestPartPaymentValueSpecified)
                    return null;

                return InterestPartPaymentValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
            }
            set {
                InterestPartPaymentValue = value.HasValue ? value.GetValueOrDefault().ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                InterestPartPaymentValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("InterestAnnual")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public string InterestAnnualValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool InterestAnnualValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? InterestAnnual {
            get {
                if (!InterestAnnualValueSpecified)
                    return null;

                return InterestAnnualValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
            }
            set {
                InterestAnnualValue = value.HasValue ? value.GetValueOrDefault().ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                InterestAnnualValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("CapitalAmountAnnual")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public string CapitalAmountAnnualValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool CapitalAmountAnnualValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? CapitalAmountAnnual {
            get {
                if (!CapitalAmountAnnualValueSpecified)
                    return null;
                 
                return CapitalAmountAnnualValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
            }
            set {
                CapitalAmountAnnualValue = value.HasValue ? value.GetValueOrDefault().ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                CapitalAmountAnnualValueSpecified = value.HasValue;
            }
        }

        [MinLengthAttribute(1)]
        [MaxLengthAttribute(1)]
        [RegularExpressionAttribute(@"E|D")]
        [System.Xml.Serialization.XmlAttributeAttribute("InterestCode")]
        public string InterestCode {
            get;
            set;
        }
        
        [MaxLengthAttribute(20)]
        [System.Xml.Serialization.XmlAttributeAttribute("CodingInterest")]
        public string CodingInterest {
            get;
            set;
        }
        
        [MaxLengthAttribute(1)]
        [System.Xml.Serialization.XmlAttributeAttribute("VATCodeXCharges")]
        public string VATCodeXCharges {
            get;
            set;
        }
        
        [MaxLengthAttribute(30)]
        [System.Xml.Serialization.XmlAttributeAttribute("CodingXCharges")]
        public string CodingXCharges {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("AmountXCharges")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public string AmountXChargesValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool AmountXChargesValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? AmountXCharges {
            get {
                if (!AmountXChargesValueSpecified)
                    return null;                
                
                return AmountXChargesValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
            }
            set {
                AmountXChargesValue = value.HasValue ? value.GetValueOrDefault().ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                AmountXChargesValueSpecified = value.HasValue;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("EndDate", DataType="date")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public System.DateTime EndDateValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool EndDateValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? EndDate {
            get {
                if (!EndDateValueSpecified)
                    return null;

                return EndDateValue;
            }
            set {
                EndDateValue = value.GetValueOrDefault();
                EndDateValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("AccountingDate", DataType="date")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public System.DateTime AccountingDateValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool AccountingDateValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? AccountingDate {
            get {
                if (!AccountingDateValueSpecified) 
                    return null;

                return AccountingDateValue;
            }
            set {
                AccountingDateValue = value.GetValueOrDefault();
                AccountingDateValueSpecified = value.HasValue;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("NextRun")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public long NextRunValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool NextRunValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? NextRun {
            get {
                if (!NextRunValueSpecified)
                    return null; 
                
                return NextRunValue;
            }
            set {
                NextRunValue = value.GetValueOrDefault();
                NextRunValueSpecified = value.HasValue;
            }
        }

        [MaxLengthAttribute(1)]
        [System.Xml.Serialization.XmlAttributeAttribute("SendNotDueInvDirectlyDC")]
        public string SendNotDueInvDirectlyDC {
            get;
            set;
        }
        
        [MaxLengthAttribute(20)]
        [System.Xml.Serialization.XmlAttributeAttribute("ReferenceNo")]
        public string ReferenceNo {
            get;
            set;
        }
        
        [MaxLengthAttribute(2)]
        [System.Xml.Serialization.XmlAttributeAttribute("FixedDueDate")]
        public string FixedDueDate {
            get;
            set;
        }
    }
}
