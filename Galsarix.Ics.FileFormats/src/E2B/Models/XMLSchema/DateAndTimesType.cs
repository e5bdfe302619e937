using Galsarix.Ics.FileFormats.E2B.Models.XMLSchema;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.ComponentModel.DataAnnotations;
    using System.Xml;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("DateAndTimesType", Namespace="http://www.e2b.no/XMLSchema")]
    public partial class DateAndTimesType {
        
        [System.Xml.Serialization.XmlElementAttribute("Year")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal YearValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool YearValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Year {
            get {
                if ((YearValueSpecified == true)) {
                    return YearValue;
                }
                else {
                    return null;
                }
            }
            set {
                YearValue = value.GetValueOrDefault();
                YearValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Month")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal MonthValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool MonthValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Month {
            get {
                if ((MonthValueSpecified == true)) {
                    return MonthValue;
                }
                else {
                    return null;
                }
            }
            set {
                MonthValue = value.GetValueOrDefault();
                MonthValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Day")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal DayValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool DayValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Day {
            get {
                if ((DayValueSpecified == true)) {
                    return DayValue;
                }
                else {
                    return null;
                }
            }
            set {
                DayValue = value.GetValueOrDefault();
                DayValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Hour")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal HourValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool HourValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Hour {
            get {
                if ((HourValueSpecified == true)) {
                    return HourValue;
                }
                else {
                    return null;
                }
            }
            set {
                HourValue = value.GetValueOrDefault();
                HourValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Minute")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public decimal MinuteValue { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool MinuteValueSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Minute {
            get {
                if ((MinuteValueSpecified == true)) {
                    return MinuteValue;
                }
                else {
                    return null;
                }
            }
            set {
                MinuteValue = value.GetValueOrDefault();
                MinuteValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("subClass")]
        [Required()]
        public DateAndTimesRoleType SubClass { get; set; }
    }
}
