namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("OpenTransactionsDetailsType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.Description("SubType - Open transactions details")]
    public class OpenTransactionsDetailsType {
        
        private System.DateTime dueDateField;
        
        private bool dueDateFieldSpecified;
        
        private decimal statusField;
        
        private bool statusFieldSpecified;
        
        private decimal amountField;
        
        private bool amountFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("InvoiceNumber")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string InvoiceNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DueDate", DataType="date")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.DateTime DueDateValue {
            get {
                return this.dueDateField;
            }
            set {
                this.dueDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool DueDateValueSpecified {
            get {
                return this.dueDateFieldSpecified;
            }
            set {
                this.dueDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> DueDate
        {
            get {
                if ((this.DueDateValueSpecified == true)) {
                    return DueDateValue;
                }
                else {
                    return null;
                }
            }
            set {
                DueDateValue = value.GetValueOrDefault();
                DueDateValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Status")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal StatusValue {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool StatusValueSpecified {
            get {
                return this.statusFieldSpecified;
            }
            set {
                this.statusFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Status
        {
            get {
                if ((this.StatusValueSpecified == true)) {
                    return StatusValue;
                }
                else {
                    return null;
                }
            }
            set {
                StatusValue = value.GetValueOrDefault();
                StatusValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("OriginalAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal OriginalAmountValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool OriginalAmountValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? OriginalAmount
        {
            get {
                if ((this.OriginalAmountValueSpecified == true)) {
                    return OriginalAmountValue;
                }
                else {
                    return null;
                }
            }
            set {
                OriginalAmountValue = value.GetValueOrDefault();
                OriginalAmountValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Amount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal AmountValue {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool AmountValueSpecified {
            get {
                return this.amountFieldSpecified;
            }
            set {
                this.amountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Amount
        {
            get {
                if ((this.AmountValueSpecified == true)) {
                    return AmountValue;
                }
                else {
                    return null;
                }
            }
            set {
                AmountValue = value.GetValueOrDefault();
                AmountValueSpecified = (value != null);
            }
        }
    }
}
