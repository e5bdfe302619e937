using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("VatInfoType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("Sub-type - Vat-information")]
    public class VatInfoType {
        
        /// <remarks/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement("VatPercent")]
        public decimal VatPercentValue { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool VatPercentValueSpecified { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        public decimal? VatPercent {
            get {
                if (this.VatPercentValueSpecified) {
                    return VatPercentValue;
                }
                else {
                    return default(decimal?);
                }
            }
            set {
                VatPercentValue = value.GetValueOrDefault();
                VatPercentValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement("VatBaseAmount")]
        public decimal VatBaseAmountValue { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool VatBaseAmountValueSpecified { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        public decimal? VatBaseAmount {
            get {
                if (this.VatBaseAmountValueSpecified) {
                    return VatBaseAmountValue;
                }
                else {
                    return default(decimal?);
                }
            }
            set {
                VatBaseAmountValue = value.GetValueOrDefault();
                VatBaseAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement("VatAmount")]
        public decimal VatAmountValue { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool VatAmountValueSpecified { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        public decimal? VatAmount {
            get {
                if (this.VatAmountValueSpecified) {
                    return VatAmountValue;
                }
                else {
                    return default(decimal?);
                }
            }
            set {
                VatAmountValue = value.GetValueOrDefault();
                VatAmountValueSpecified = value.HasValue;
            }
        }
    }
}
