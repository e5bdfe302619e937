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
    [System.Xml.Serialization.XmlTypeAttribute("PassengersType", Namespace="http://www.e2b.no/XMLSchema")]
    public partial class PassengersType {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<PassengerCategoryType> _passengerCategory;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<PassengerType> _passenger;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Coded")]
        public string Coded {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PassengerCategory")]
        public System.Collections.ObjectModel.Collection<PassengerCategoryType> PassengerCategory {
            get {
                return this._passengerCategory;
            }
            set {
                this._passengerCategory = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PassengerCategorySpecified {
            get {
                return this.PassengerCategory != null && this.PassengerCategory.Count != 0;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Passenger")]
        public System.Collections.ObjectModel.Collection<PassengerType> Passenger {
            get {
                return this._passenger;
            }
            set {
                this._passenger = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PassengerSpecified {
            get {
                return this.Passenger != null && this.Passenger.Count != 0;
            }
        }
    }
}
