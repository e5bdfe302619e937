namespace Galsarix.Ics.FileFormats.Renlabex.SalesLedgerServices.Models
{
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("NewSLSCaseLedgerSetLedgerSubscriptionSetPartPaymentHeader", AnonymousType=true)]
    public class NewSLSCaseLedgerSubscriptionPaymentHeader
    {
        
        [System.Xml.Serialization.XmlElementAttribute("PartPaymentRow")]
        [System.ComponentModel.DataAnnotations.Required]
        public System.Collections.Generic.List<NewSLSCaseLedgerSubscriptionPaymentRow> PartPaymentRow { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("PartPaymentPlan")]
        public System.Collections.Generic.List<NewSLSCaseLedgerSubscriptionPaymentPlan> PartPaymentPlan { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(20)]
        public string ContractNumber { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        [System.ComponentModel.DataAnnotations.MaxLength(20)]
        [System.ComponentModel.DataAnnotations.Required]
        public string CustomerNumber { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        [System.ComponentModel.DataAnnotations.MaxLength(60)]
        [System.ComponentModel.DataAnnotations.Required]
        public string Description1 { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(60)]
        public string Description2 { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(60)]
        public string Description3 { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(60)]
        public string Description4 { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(60)]
        public string Description5 { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(60)]
        public string Reference { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("SalesNumber")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public long SalesNumberValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool SalesNumberValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<long> SalesNumber
        {
            get
            {
                if ((this.SalesNumberValueSpecified == false))
                {
                    return new System.Nullable<long>();
                }
                return this.SalesNumberValue;
            }
            set
            {
                this.SalesNumberValue = value.GetValueOrDefault();
                this.SalesNumberValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        [System.ComponentModel.DataAnnotations.MaxLength(20)]
        [System.ComponentModel.DataAnnotations.Required]
        public string SearchField { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(1)]
        [System.ComponentModel.DataAnnotations.RegularExpression("Y|N")]
        public string PrintContract { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("FirstRun")]
        [System.ComponentModel.DataAnnotations.RegularExpression("12|11|10|9|8|7|6|5|4|3|2|1")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public long FirstRunValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool FirstRunValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<long> FirstRun
        {
            get
            {
                if ((this.FirstRunValueSpecified == false))
                {
                    return new System.Nullable<long>();
                }
                return this.FirstRunValue;
            }
            set
            {
                this.FirstRunValue = value.GetValueOrDefault();
                this.FirstRunValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(10)]
        public string CostCentre { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
        [System.ComponentModel.DataAnnotations.Required]
        public System.DateTime ContractDate { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
        [System.ComponentModel.DataAnnotations.Required]
        public System.DateTime FirstSubscriptionDate { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("SecondSubscriptionDate", DataType="date")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.DateTime SecondSubscriptionDateValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool SecondSubscriptionDateValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> SecondSubscriptionDate
        {
            get
            {
                if ((this.SecondSubscriptionDateValueSpecified == false))
                {
                    return new System.Nullable<System.DateTime>();
                }
                return this.SecondSubscriptionDateValue;
            }
            set
            {
                this.SecondSubscriptionDateValue = value.GetValueOrDefault();
                this.SecondSubscriptionDateValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
        [System.ComponentModel.DataAnnotations.Required]
        public System.DateTime FromPeriod { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.Required]
        public long PaymentTerms1 { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("PaymentTerms2")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public long PaymentTerms2Value { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool PaymentTerms2ValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<long> PaymentTerms2
        {
            get
            {
                if ((this.PaymentTerms2ValueSpecified == false))
                {
                    return new System.Nullable<long>();
                }
                return this.PaymentTerms2Value;
            }
            set
            {
                this.PaymentTerms2Value = value.GetValueOrDefault();
                this.PaymentTerms2ValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MinLength(3)]
        [System.ComponentModel.DataAnnotations.MaxLength(3)]
        [System.ComponentModel.DataAnnotations.Required]
        public string CurrencyCode { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.Required]
        public long CreditTime { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.RegularExpression("1|3|6|12")]
        [System.ComponentModel.DataAnnotations.Required]
        public long Periodicity { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("EntryFee")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public string EntryFeeValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool EntryFeeValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> EntryFee
        {
            get
            {
                if ((this.EntryFeeValueSpecified == false))
                {
                    return new System.Nullable<decimal>();
                }
                return Galsarix.Ics.Library.StringExtensions.ToDecimalNullable(this.EntryFeeValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                this.EntryFeeValue = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                this.EntryFeeValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("VATCodeEntryFee")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public long VATCodeEntryFeeValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool VATCodeEntryFeeValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<long> VATCodeEntryFee
        {
            get
            {
                if ((this.VATCodeEntryFeeValueSpecified == false))
                {
                    return new System.Nullable<long>();
                }
                return this.VATCodeEntryFeeValue;
            }
            set
            {
                this.VATCodeEntryFeeValue = value.GetValueOrDefault();
                this.VATCodeEntryFeeValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(20)]
        public string CodingEntryFee { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("SubscriptionFee")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public string SubscriptionFeeValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool SubscriptionFeeValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> SubscriptionFee
        {
            get
            {
                if ((this.SubscriptionFeeValueSpecified == false))
                {
                    return new System.Nullable<decimal>();
                }
                return Galsarix.Ics.Library.StringExtensions.ToDecimalNullable(this.SubscriptionFeeValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                this.SubscriptionFeeValue = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                this.SubscriptionFeeValueSpecified = value.HasValue;            
            }
        }

        
        [System.Xml.Serialization.XmlAttributeAttribute("VATCodeAdviceFee")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public long VATCodeAdviceFeeValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool VATCodeAdviceFeeValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<long> VATCodeAdviceFee
        {
            get
            {
                if ((this.VATCodeAdviceFeeValueSpecified == false))
                {
                    return new System.Nullable<long>();
                }
                return this.VATCodeAdviceFeeValue;
            }
            set
            {
                this.VATCodeAdviceFeeValue = value.GetValueOrDefault();
                this.VATCodeAdviceFeeValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(20)]
        public string CodingAdviceFee { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("HandlingOfPartPayment")]
        [System.ComponentModel.DataAnnotations.RegularExpression("1|2|3")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public long HandlingOfPartPaymentValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool HandlingOfPartPaymentValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<long> HandlingOfPartPayment
        {
            get
            {
                if ((this.HandlingOfPartPaymentValueSpecified == false))
                {
                    return new System.Nullable<long>();
                }
                return this.HandlingOfPartPaymentValue;
            }
            set
            {
                this.HandlingOfPartPaymentValue = value.GetValueOrDefault();
                this.HandlingOfPartPaymentValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        [System.ComponentModel.DataAnnotations.MaxLength(1)]
        [System.ComponentModel.DataAnnotations.RegularExpression("P|A")]
        [System.ComponentModel.DataAnnotations.Required]
        public string TypeOfInterest { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("InterestPartPayment")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public string InterestPartPaymentValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool InterestPartPaymentValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> InterestPartPayment
        {
            get
            {
                if ((this.InterestPartPaymentValueSpecified == false))
                {
                    return new System.Nullable<decimal>();
                }
                return Galsarix.Ics.Library.StringExtensions.ToDecimalNullable(this.InterestPartPaymentValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                this.InterestPartPaymentValue = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                this.InterestPartPaymentValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("InterestAnnual")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public string InterestAnnualValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool InterestAnnualValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> InterestAnnual
        {
            get
            {
                if ((this.InterestAnnualValueSpecified == false))
                {
                    return new System.Nullable<decimal>();
                }
                return Galsarix.Ics.Library.StringExtensions.ToDecimalNullable(this.InterestAnnualValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                this.InterestAnnualValue = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                this.InterestAnnualValueSpecified = value.HasValue;            
            }
        }

        
        [System.Xml.Serialization.XmlAttributeAttribute("CapitalAmountAnnual")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public string CapitalAmountAnnualValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool CapitalAmountAnnualValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> CapitalAmountAnnual
        {
            get
            {
                if ((this.CapitalAmountAnnualValueSpecified == false))
                {
                    return new System.Nullable<decimal>();
                }
                return Galsarix.Ics.Library.StringExtensions.ToDecimalNullable(this.CapitalAmountAnnualValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                this.CapitalAmountAnnualValue = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                this.CapitalAmountAnnualValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        [System.ComponentModel.DataAnnotations.MaxLength(1)]
        [System.ComponentModel.DataAnnotations.RegularExpression("E|D")]
        public string InterestCode { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(20)]
        public string CodingInterest { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(1)]
        public string VATCodeXCharges { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(30)]
        public string CodingXCharges { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("AmountXCharges")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public string AmountXChargesValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool AmountXChargesValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> AmountXCharges
        {
            get
            {
                if ((this.AmountXChargesValueSpecified == false))
                {
                    return new System.Nullable<decimal>();
                }
                return Galsarix.Ics.Library.StringExtensions.ToDecimalNullable(this.AmountXChargesValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                this.AmountXChargesValue = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                this.AmountXChargesValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("EndDate", DataType="date")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.DateTime EndDateValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool EndDateValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> EndDate
        {
            get
            {
                if ((this.EndDateValueSpecified == false))
                {
                    return new System.Nullable<System.DateTime>();
                }
                return this.EndDateValue;
            }
            set
            {
                this.EndDateValue = value.GetValueOrDefault();
                this.EndDateValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("AccountingDate", DataType="date")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.DateTime AccountingDateValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool AccountingDateValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> AccountingDate
        {
            get
            {
                if ((this.AccountingDateValueSpecified == false))
                {
                    return new System.Nullable<System.DateTime>();
                }
                return this.AccountingDateValue;
            }
            set
            {
                this.AccountingDateValue = value.GetValueOrDefault();
                this.AccountingDateValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("NextRun")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public long NextRunValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool NextRunValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<long> NextRun
        {
            get
            {
                if ((this.NextRunValueSpecified == false))
                {
                    return new System.Nullable<long>();
                }
                return this.NextRunValue;
            }
            set
            {
                this.NextRunValue = value.GetValueOrDefault();
                this.NextRunValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(1)]
        public string SendNotDueInvDirectlyDC { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(20)]
        public string ReferenceNo { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLength(2)]
        public string FixedDueDate { get; set; }
    }
}
