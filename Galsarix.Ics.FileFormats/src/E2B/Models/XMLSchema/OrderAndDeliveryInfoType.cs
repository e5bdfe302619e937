namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("OrderAndDeliveryInfoType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.Description("Sub-type - Order- or Delivery-information")]
    public class OrderAndDeliveryInfoType {
        
        private decimal unitPriceField;
        
        private bool unitPriceFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("UnitOfMeasure")]
        public string UnitOfMeasure {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UnitPrice")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal UnitPriceValue {
            get {
                return this.unitPriceField;
            }
            set {
                this.unitPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool UnitPriceValueSpecified {
            get {
                return this.unitPriceFieldSpecified;
            }
            set {
                this.unitPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? UnitPrice
        {
            get {
                if ((this.UnitPriceValueSpecified == true)) {
                    return UnitPriceValue;
                }
                else {
                    return null;
                }
            }
            set {
                UnitPriceValue = value.GetValueOrDefault();
                UnitPriceValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PriceType")]
        public string PriceType {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Quantity")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal QuantityValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool QuantityValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Quantity
        {
            get {
                if ((this.QuantityValueSpecified == true)) {
                    return QuantityValue;
                }
                else {
                    return null;
                }
            }
            set {
                QuantityValue = value.GetValueOrDefault();
                QuantityValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LineNum")]
        public string LineNum {
            get;
            set;
        }
    }
}
