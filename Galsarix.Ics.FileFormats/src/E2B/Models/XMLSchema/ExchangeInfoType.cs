namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;
    using System.Diagnostics;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("ExchangeInfoType", Namespace="http://www.e2b.no/XMLSchema")]
    [DescriptionAttribute("Sub-type - Exchange-information")]
    public class ExchangeInfoType {
        
        [RequiredAttribute()]
        [XmlElementAttribute("Currency")]
        public string Currency { get; set; }
        
        [RequiredAttribute()]
        [XmlElementAttribute("ForeignAmount")]
        public decimal ForeignAmount { get; set; }

        [XmlElementAttribute("ExchangeRate")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public decimal ExchangeRateValue { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool ExchangeRateValueSpecified { get; set; }

        [XmlIgnoreAttribute()]
        public decimal? ExchangeRate {
            get => ExchangeRateValueSpecified ? (decimal?) ExchangeRateValue : null;
            set {
                ExchangeRateValue = value.GetValueOrDefault();
                ExchangeRateValueSpecified = value.HasValue;
            }
        }

        [XmlElementAttribute("ExchangeDate", DataType="date")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public DateTime ExchangeDateValue { get; set; }

        [XmlIgnoreAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool ExchangeDateValueSpecified { get; set; }

        [XmlIgnoreAttribute()]
        public DateTime? ExchangeDate {
            get => ExchangeDateValueSpecified ? (DateTime?) ExchangeDateValue : null;
            set {
                ExchangeDateValue = value.GetValueOrDefault();
                ExchangeDateValueSpecified = value.HasValue;
            }
        }
    }
}
