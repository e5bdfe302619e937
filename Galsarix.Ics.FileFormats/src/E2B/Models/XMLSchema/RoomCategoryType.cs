namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("RoomCategoryType", Namespace="http://www.e2b.no/XMLSchema")]
    public partial class RoomCategoryType {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Category")]
        [Required()]
        public string Category {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Stars")]
        public string Stars {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NumberOfCategory")]
        [Required()]
        public long NumberOfCategory {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NumberOfGuests")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public long NumberOfGuestsValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool NumberOfGuestsValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<long> NumberOfGuests {
            get {
                if ((this.NumberOfGuestsValueSpecified == true)) {
                    return this.NumberOfGuestsValue;
                }
                else {
                    return new System.Nullable<long>();
                }
            }
            set {
                this.NumberOfGuestsValue = value.GetValueOrDefault();
                this.NumberOfGuestsValueSpecified = value.HasValue;
            }
        }
    }
}
