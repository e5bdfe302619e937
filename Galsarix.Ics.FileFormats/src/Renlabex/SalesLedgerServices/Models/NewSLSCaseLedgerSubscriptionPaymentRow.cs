using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Renlabex.SalesLedgerServices.Models
{
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, TypeName="NewSLSCaseLedgerSetLedgerSubscriptionSetPartPaymentHeaderPartPaymentRow")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class NewSLSCaseLedgerSubscriptionPaymentRow
    {
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description
        {
            get;
            set;
        }

        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("F|K")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Recordtype
        {
            get;
            set;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("AmountContractRow")]
        public string AmountContractRowValue
        {
            get;
            set;
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool AmountContractRowValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? AmountContractRow
        {
            get {
                if (!AmountContractRowValueSpecified) {
                    return null;
                }
                return AmountContractRowValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
            }
            set {
                AmountContractRowValue = (value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null);
                AmountContractRowValueSpecified = (value.HasValue);
            }
        }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("1|2")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long SubscriptionAmountType
        {
            get;
            set;
        }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("1|2|3")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("TypeOfPaymentPlan")]
        public long TypeOfPaymentPlanValue
        {
            get;
            set;
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool TypeOfPaymentPlanValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? TypeOfPaymentPlan
        {
            get {
                if (!TypeOfPaymentPlanValueSpecified) {
                    return null;
                }
                return TypeOfPaymentPlanValue;
            }
            set {
                TypeOfPaymentPlanValue = value.GetValueOrDefault();
                TypeOfPaymentPlanValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long VATCode
        {
            get;
            set;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Periodicity")]
        public long PeriodicityValue
        {
            get;
            set;
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool PeriodicityValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? Periodicity
        {
            get {
                if (!PeriodicityValueSpecified) {
                    return null;
                }
                return PeriodicityValue;
            }
            set {
                PeriodicityValue = value.GetValueOrDefault();
                PeriodicityValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("NoOfSubscriptions")]
        public long NoOfSubscriptionsValue
        {
            get;
            set;
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool NoOfSubscriptionsValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? NoOfSubscriptions
        {
            get {
                if (!NoOfSubscriptionsValueSpecified) {
                    return null;
                }
                return NoOfSubscriptionsValue;
            }
            set {
                NoOfSubscriptionsValue = value.GetValueOrDefault();
                NoOfSubscriptionsValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Quantity")]
        public string QuantityValue
        {
            get;
            set;
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool QuantityValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Quantity
        {
            get {
                if (!QuantityValueSpecified) {
                    return null;
                }
                return QuantityValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
            }
            set {
                QuantityValue = (value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null);
                QuantityValueSpecified = (value.HasValue);
            }
        }

        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(6)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Unit
        {
            get;
            set;
        }

        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(20)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Coding
        {
            get;
            set;
        }

        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y|N")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PartPaymentInterest
        {
            get;
            set;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("SubscriptionAmount")]
        public string SubscriptionAmountValue
        {
            get;
            set;
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool SubscriptionAmountValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? SubscriptionAmount
        {
            get {
                if (!SubscriptionAmountValueSpecified) {
                    return null;
                }
                return SubscriptionAmountValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
            }
            set {
                SubscriptionAmountValue = (value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null);
                SubscriptionAmountValueSpecified = (value.HasValue);
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Utilities")]
        public long UtilitiesValue
        {
            get;
            set;
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool UtilitiesValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? Utilities
        {
            get {
                if (!UtilitiesValueSpecified) {
                    return null;
                }
                return UtilitiesValue;
            }
            set {
                UtilitiesValue = value.GetValueOrDefault();
                UtilitiesValueSpecified = value.HasValue;
            }
        }
    }
}
