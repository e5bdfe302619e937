namespace Galsarix.Ics.FileFormats.Renlabex.SalesLedgerServices.Models
{
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("NewSLSCaseLedgerSetLedgerSubscriptionSetPartPaymentHeaderPartPaymentPlan", AnonymousType=true)]
    public class NewSLSCaseLedgerSubscriptionPaymentPlan
    {
        
        [System.Xml.Serialization.XmlAttributeAttribute("AmortizationAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public string AmortizationAmountValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool AmortizationAmountValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> AmortizationAmount
        {
            get
            {
                if ((this.AmortizationAmountValueSpecified == false))
                {
                    return new System.Nullable<decimal>();
                }
                return Galsarix.Ics.Library.StringExtensions.ToDecimalNullable(this.AmortizationAmountValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                this.AmortizationAmountValue = value.HasValue ? value.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                this.AmortizationAmountValueSpecified = value.HasValue;            
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("AmortizationFrom", DataType="date")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.DateTime AmortizationFromValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool AmortizationFromValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> AmortizationFrom
        {
            get
            {
                if ((this.AmortizationFromValueSpecified == false))
                {
                    return new System.Nullable<System.DateTime>();
                }
                return this.AmortizationFromValue;
            }
            set
            {
                this.AmortizationFromValue = value.GetValueOrDefault();
                this.AmortizationFromValueSpecified = value.HasValue;            
            }
        }
    }
}
