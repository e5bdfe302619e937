namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ItemisationType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.Description("SubType - Itemisation")]
    public class ItemisationType {
        
        [System.Xml.Serialization.XmlElementAttribute("Date", DataType="date")]
        [System.ComponentModel.DataAnnotations.Required()]
        public System.DateTime Date {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Time", DataType="time")]
        [System.ComponentModel.DataAnnotations.Required()]
        public System.DateTime Time {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FreeText")]
        public string FreeText {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FromNumber")]
        public string FromNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ToNumber")]
        public string ToNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FromCountry")]
        public string FromCountry {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ToCountry")]
        public string ToCountry {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FromDest")]
        public string FromDest {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ToDest")]
        public string ToDest {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Dur")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal DurValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool DurValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Dur
        {
            get {
                if ((this.DurValueSpecified == true)) {
                    return DurValue;
                }
                else {
                    return null;
                }
            }
            set {
                DurValue = value.GetValueOrDefault();
                DurValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Vol")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal VolValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool VolValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Vol
        {
            get {
                if ((this.VolValueSpecified == true)) {
                    return VolValue;
                }
                else {
                    return null;
                }
            }
            set {
                VolValue = value.GetValueOrDefault();
                VolValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("VolUnit")]
        public string VolUnit {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("VatBaseAmount")]
        [System.ComponentModel.DataAnnotations.Required()]
        public decimal VatBaseAmount {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("VatAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal VatAmountValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool VatAmountValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? VatAmount
        {
            get {
                if ((this.VatAmountValueSpecified == true)) {
                    return VatAmountValue;
                }
                else {
                    return null;
                }
            }
            set {
                VatAmountValue = value.GetValueOrDefault();
                VatAmountValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("GrossAmount")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal GrossAmountValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool GrossAmountValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? GrossAmount
        {
            get {
                if ((this.GrossAmountValueSpecified == true)) {
                    return GrossAmountValue;
                }
                else {
                    return null;
                }
            }
            set {
                GrossAmountValue = value.GetValueOrDefault();
                GrossAmountValueSpecified = (value != null);
            }
        }
    }
}
