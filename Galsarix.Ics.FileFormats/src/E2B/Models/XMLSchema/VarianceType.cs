using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("VarianceType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("SubType - Information about variance")]
    public class VarianceType {
        
        [XmlIgnore]
        Collection<VarianceDescriptionType> _varianceDescription;
        
        /// <remarks/>
        [XmlElement("VarianceDescription")]
        public Collection<VarianceDescriptionType> VarianceDescription { 
            get {
                return _varianceDescription;
            }
            set {
                _varianceDescription = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnore]
        public bool VarianceDescriptionSpecified {
            get {
                return VarianceDescription != null && VarianceDescription.Count != 0;
            }
        }
        
        [XmlIgnore]
        Collection<string> _varianceFreeText;
        
        /// <remarks/>
        [XmlElement("VarianceFreeText")]
        public Collection<string> VarianceFreeText { 
            get {
                return _varianceFreeText;
            }
            set {
                _varianceFreeText = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnore]
        public bool VarianceFreeTextSpecified {
            get {
                return VarianceFreeText != null && VarianceFreeText.Count != 0;
            }
        }
    }
}
