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
    [System.Xml.Serialization.XmlTypeAttribute("RoomType", Namespace="http://www.e2b.no/XMLSchema")]
    public partial class RoomType {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<RoomCategoryType> _roomCategory;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<RoomInformationType> _information;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Coded")]
        public string Coded {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("GuestsCoded")]
        public string GuestsCoded {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RoomCategory")]
        public System.Collections.ObjectModel.Collection<RoomCategoryType> RoomCategory {
            get {
                return this._roomCategory;
            }
            set {
                this._roomCategory = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RoomCategorySpecified {
            get {
                return this.RoomCategory != null && this.RoomCategory.Count != 0;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Information")]
        public System.Collections.ObjectModel.Collection<RoomInformationType> Information {
            get {
                return this._information;
            }
            set {
                this._information = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InformationSpecified {
            get {
                return this.Information != null && this.Information.Count != 0;
            }
        }
    }
}
