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
    [System.Xml.Serialization.XmlTypeAttribute("TotalsType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("SubType - Totals")]
    public class TotalsType {
        
        /// <remarks/>
        [Required]
        [XmlElement("VatBaseAmount")]
        public decimal VatBaseAmount { get; set; }
        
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
        
        /// <remarks/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement("GrossAmount")]
        public decimal GrossAmountValue { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool GrossAmountValueSpecified { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        public decimal? GrossAmount {
            get {
                if (this.GrossAmountValueSpecified) {
                    return GrossAmountValue;
                }
                else {
                    return default(decimal?);
                }
            }
            set {
                GrossAmountValue = value.GetValueOrDefault();
                GrossAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement("CorporateVatBaseAmount")]
        public decimal CorporateVatBaseAmountValue { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool CorporateVatBaseAmountValueSpecified { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        public decimal? CorporateVatBaseAmount {
            get {
                if (this.CorporateVatBaseAmountValueSpecified) {
                    return CorporateVatBaseAmountValue;
                }
                else {
                    return default(decimal?);
                }
            }
            set {
                CorporateVatBaseAmountValue = value.GetValueOrDefault();
                CorporateVatBaseAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement("CorporateVatAmount")]
        public decimal CorporateVatAmountValue { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool CorporateVatAmountValueSpecified { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        public decimal? CorporateVatAmount {
            get {
                if (this.CorporateVatAmountValueSpecified) {
                    return CorporateVatAmountValue;
                }
                else {
                    return default(decimal?);
                }
            }
            set {
                CorporateVatAmountValue = value.GetValueOrDefault();
                CorporateVatAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement("CorporateGrossAmount")]
        public decimal CorporateGrossAmountValue { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool CorporateGrossAmountValueSpecified { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        public decimal? CorporateGrossAmount {
            get {
                if (this.CorporateGrossAmountValueSpecified) {
                    return CorporateGrossAmountValue;
                }
                else {
                    return default(decimal?);
                }
            }
            set {
                CorporateGrossAmountValue = value.GetValueOrDefault();
                CorporateGrossAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement("PrivateVatBaseAmount")]
        public decimal PrivateVatBaseAmountValue { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool PrivateVatBaseAmountValueSpecified { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        public decimal? PrivateVatBaseAmount {
            get {
                if (this.PrivateVatBaseAmountValueSpecified) {
                    return PrivateVatBaseAmountValue;
                }
                else {
                    return default(decimal?);
                }
            }
            set {
                PrivateVatBaseAmountValue = value.GetValueOrDefault();
                PrivateVatBaseAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement("PrivateVatAmount")]
        public decimal PrivateVatAmountValue { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool PrivateVatAmountValueSpecified { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        public decimal? PrivateVatAmount {
            get {
                if (this.PrivateVatAmountValueSpecified) {
                    return PrivateVatAmountValue;
                }
                else {
                    return default(decimal?);
                }
            }
            set {
                PrivateVatAmountValue = value.GetValueOrDefault();
                PrivateVatAmountValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement("PrivateGrossAmount")]
        public decimal PrivateGrossAmountValue { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool PrivateGrossAmountValueSpecified { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        public decimal? PrivateGrossAmount {
            get {
                if (this.PrivateGrossAmountValueSpecified) {
                    return PrivateGrossAmountValue;
                }
                else {
                    return default(decimal?);
                }
            }
            set {
                PrivateGrossAmountValue = value.GetValueOrDefault();
                PrivateGrossAmountValueSpecified = value.HasValue;
            }
        }
    }
}
