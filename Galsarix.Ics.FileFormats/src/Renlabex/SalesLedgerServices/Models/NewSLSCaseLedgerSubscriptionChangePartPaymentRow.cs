using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.Xml.Serialization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Renlabex.SalesLedgerServices.Models {
[GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute("NewSLSCaseLedgerSetLedgerSubscriptionSetChangePartPaymentHeaderChangePartPaymentRow", AnonymousType=true)]
[DebuggerStepThrough]
public class NewSLSCaseLedgerSubscriptionChangePartPaymentRow {

    [XmlAttributeAttribute("Description")]
    [MinLengthAttribute(1)]
    [MaxLengthAttribute(60)]
    public string Description { get; set; }

    [XmlAttributeAttribute("AmountContractRow")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string AmountContractRowValue { get; set; }

    [XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool AmountContractRowValueSpecified { get; set; }

    [XmlIgnoreAttribute()]
    public Nullable<decimal> AmountContractRow {
        get { 
            if (this.AmountContractRowValueSpecified==false) {
                return null; 
            } 
            return AmountContractRowValue.ToDecimalNullable(CultureInfo.InvariantCulture);
        }
        set {
            if (value == null){
                this.AmountContractRowValue = null;
                this.AmountContractRowValueSpecified = false;
            } 
            else {
                this.AmountContractRowValue = value.Value.ToString("0.00",  CultureInfo.InvariantCulture);
                this.AmountContractRowValueSpecified = true;
            }
        }
    }

    [XmlAttributeAttribute("Recordtype")]
    [MinLengthAttribute(1)]
    [MaxLengthAttribute(1)]
    [RegularExpressionAttribute("F|K")]
    public string Recordtype { get; set; }

    [XmlAttributeAttribute("SubscriptionAmount")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string SubscriptionAmountValue { get; set; }

    [XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool SubscriptionAmountValueSpecified { get; set; }

    [XmlIgnoreAttribute()]
    public Nullable<decimal> SubscriptionAmount {
        get { 
            if (this.SubscriptionAmountValueSpecified==false) {
                return null; 
            } 
            return SubscriptionAmountValue.ToDecimalNullable(CultureInfo.InvariantCulture);
        }
        set {
            if (value == null){
                this.SubscriptionAmountValue = null;
                this.SubscriptionAmountValueSpecified = false;
            } 
            else {
                this.SubscriptionAmountValue = value.Value.ToString("0.00",  CultureInfo.InvariantCulture);
                this.SubscriptionAmountValueSpecified = true;
            }
        }
    }

    [XmlAttributeAttribute("SubscriptionAmountType")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [RegularExpressionAttribute("1|2")]
    public long SubscriptionAmountTypeValue { get; set; }

    [XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool SubscriptionAmountTypeValueSpecified { get; set; }

    [XmlIgnoreAttribute()]
    public Nullable<long> SubscriptionAmountType {
        get { 
            if (this.SubscriptionAmountTypeValueSpecified==false) {
                return null; 
            } 
            return this.SubscriptionAmountTypeValue;
        }
        set {
            if (value == null){
                this.SubscriptionAmountTypeValue = 0;
                this.SubscriptionAmountTypeValueSpecified = false;
            } 
            else {
                this.SubscriptionAmountTypeValue = value.Value;
                this.SubscriptionAmountTypeValueSpecified = true;
            }
        }
    }

    [XmlAttributeAttribute("TypeOfPaymentPlan")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [RegularExpressionAttribute("1|2|3")]
    public long TypeOfPaymentPlanValue { get; set; }

    [XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool TypeOfPaymentPlanValueSpecified { get; set; }

    [XmlIgnoreAttribute()]
    public Nullable<long> TypeOfPaymentPlan {
        get { 
            if (this.TypeOfPaymentPlanValueSpecified==false) {
                return null; 
            } 
            return this.TypeOfPaymentPlanValue;
        }
        set {
            if (value == null){
                this.TypeOfPaymentPlanValue = 0;
                this.TypeOfPaymentPlanValueSpecified = false;
            } 
            else {
                this.TypeOfPaymentPlanValue = value.Value;
                this.TypeOfPaymentPlanValueSpecified = true;
            }
        }
    }

    [XmlAttributeAttribute("VATCode")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long VATCodeValue { get; set; }

    [XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool VATCodeValueSpecified { get; set; }

    [XmlIgnoreAttribute()]
    public Nullable<long> VATCode {
        get { 
            if (this.VATCodeValueSpecified==false) {
                return null; 
            } 
            return this.VATCodeValue;
        }
        set {
            if (value == null){
                this.VATCodeValue = 0;
                this.VATCodeValueSpecified = false;
            } 
            else {
                this.VATCodeValue = value.Value;
                this.VATCodeValueSpecified = true;
            }
        }
    }

    [XmlAttributeAttribute("Periodicity")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long PeriodicityValue { get; set; }

    [XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool PeriodicityValueSpecified { get; set; }

    [XmlIgnoreAttribute()]
    public Nullable<long> Periodicity {
        get { 
            if (this.PeriodicityValueSpecified==false) {
                return null; 
            } 
            return this.PeriodicityValue;
        }
        set {
            if (value == null){
                this.PeriodicityValue = 0;
                this.PeriodicityValueSpecified = false;
            } 
            else {
                this.PeriodicityValue = value.Value;
                this.PeriodicityValueSpecified = true;
            }
        }
    }

    [XmlAttributeAttribute("NoOfSubscriptions")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long NoOfSubscriptionsValue { get; set; }

    [XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool NoOfSubscriptionsValueSpecified { get; set; }

    [XmlIgnoreAttribute()]
    public Nullable<long> NoOfSubscriptions {
        get { 
            if (this.NoOfSubscriptionsValueSpecified==false) {
                return null; 
            } 
            return this.NoOfSubscriptionsValue;
        }
        set {
            if (value == null){
                this.NoOfSubscriptionsValue = 0;
                this.NoOfSubscriptionsValueSpecified = false;
            } 
            else {
                this.NoOfSubscriptionsValue = value.Value;
                this.NoOfSubscriptionsValueSpecified = true;
            }
        }
    }

    [XmlAttributeAttribute("Quantity")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string QuantityValue { get; set; }

    [XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool QuantityValueSpecified { get; set; }

    [XmlIgnoreAttribute()]
    public Nullable<decimal> Quantity {
        get { 
            if (this.QuantityValueSpecified==false) {
                return null; 
            } 
            return QuantityValue.ToDecimalNullable(CultureInfo.InvariantCulture);
        }
        set {
            if (value == null){
                this.QuantityValue = null;
                this.QuantityValueSpecified = false;
            } 
            else {
                this.QuantityValue = value.Value.ToString("0.00",  CultureInfo.InvariantCulture);
                this.QuantityValueSpecified = true;
            }
        }
    }

    [XmlAttributeAttribute("Unit")]
    [MaxLengthAttribute(6)]
    public string Unit { get; set; }

    [XmlAttributeAttribute("Coding")]
    [MaxLengthAttribute(20)]
    public string Coding { get; set; }

    [XmlAttributeAttribute("PartPaymentInterest")]
    [MaxLengthAttribute(1)]
    [RegularExpressionAttribute("Y|N")]
    public string PartPaymentInterest { get; set; }

    [XmlAttributeAttribute("Utilities")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long UtilitiesValue { get; set; }

    [XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool UtilitiesValueSpecified { get; set; }

    [XmlIgnoreAttribute()]
    public Nullable<long> Utilities {
        get { 
            if (this.UtilitiesValueSpecified==false) {
                return null; 
            } 
            return this.UtilitiesValue;
        }
        set {
            if (value == null){
                this.UtilitiesValue = 0;
                this.UtilitiesValueSpecified = false;
            } 
            else {
                this.UtilitiesValue = value.Value;
                this.UtilitiesValueSpecified = true;
            }
        }
    }

    [XmlAttributeAttribute("RowType")]
    [MaxLengthAttribute(1)]
    [RegularExpressionAttribute("D")]
    public string RowType { get; set; }

    [XmlAttributeAttribute("ValidFromDate", DataType="date")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public DateTime ValidFromDateValue { get; set; }

    [XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool ValidFromDateValueSpecified { get; set; }

    [XmlIgnoreAttribute()]
    public Nullable<DateTime> ValidFromDate {
        get { 
            if (this.ValidFromDateValueSpecified==false) {
                return null; 
            } 
            return this.ValidFromDateValue;
        }
        set {
            if (value == null){
                this.ValidFromDateValue = new DateTime();
                this.ValidFromDateValueSpecified = false;
            } 
            else {
                this.ValidFromDateValue = value.Value;
                this.ValidFromDateValueSpecified = true;
            }
        }
    }

    [XmlAttributeAttribute("OrderNo")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long OrderNoValue { get; set; }

    [XmlIgnoreAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool OrderNoValueSpecified { get; set; }

    [XmlIgnoreAttribute()]
    public Nullable<long> OrderNo {
        get { 
            if (this.OrderNoValueSpecified==false) {
                return null; 
            } 
            return this.OrderNoValue;
        }
        set {
            if (value == null){
                this.OrderNoValue = 0;
                this.OrderNoValueSpecified = false;
            } 
            else {
                this.OrderNoValue = value.Value;
                this.OrderNoValueSpecified = true;
            }
        }
    }
}
}
