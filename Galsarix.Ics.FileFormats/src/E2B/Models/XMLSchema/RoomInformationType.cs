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
    [System.Xml.Serialization.XmlTypeAttribute("RoomInformationType", Namespace="http://www.e2b.no/XMLSchema")]
    public partial class RoomInformationType {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<PassengerType> _guestName;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<string> _roomService;
        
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
        [System.Xml.Serialization.XmlElementAttribute("RoomNumber")]
        public string RoomNumber {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("GuestName")]
        public System.Collections.ObjectModel.Collection<PassengerType> GuestName {
            get {
                return this._guestName;
            }
            set {
                this._guestName = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GuestNameSpecified {
            get {
                return this.GuestName != null && this.GuestName.Count != 0;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RoomService")]
        public System.Collections.ObjectModel.Collection<string> RoomService {
            get {
                return this._roomService;
            }
            set {
                this._roomService = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RoomServiceSpecified {
            get {
                return this.RoomService != null && this.RoomService.Count != 0;
            }
        }
    }
}
