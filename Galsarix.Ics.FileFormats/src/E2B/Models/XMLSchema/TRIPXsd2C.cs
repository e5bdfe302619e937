namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("BookInfoType", Namespace="http://www.e2b.no/XMLSchema")]
    public class BookInfoType : IBookingInfoGroup, IInitAtt {
        
        private System.Collections.ObjectModel.Collection<HotelType> _hotelStay;
        
        private System.Collections.ObjectModel.Collection<TravelType> _travel;
        
        private System.Collections.ObjectModel.Collection<ServiceType> _service;
        
        private System.Collections.ObjectModel.Collection<string> _comment;
        
        private System.Collections.ObjectModel.Collection<DetailsType> _details;

        [System.Xml.Serialization.XmlElementAttribute("BookingInformation")]
        public BookingInformationType BookingInformation {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("HotelStay")]
        public System.Collections.ObjectModel.Collection<HotelType> HotelStay {
            get {
                return this._hotelStay;
            }
            set {
                this._hotelStay = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HotelStaySpecified {
            get {
                return HotelStay != null && HotelStay.Count != 0;        }
        }

        [System.Xml.Serialization.XmlElementAttribute("Travel")]
        public System.Collections.ObjectModel.Collection<TravelType> Travel {
            get {
                return this._travel;
            }
            set {
                this._travel = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TravelSpecified {
            get {
                return Travel != null && Travel.Count != 0;        }
        }

        [System.Xml.Serialization.XmlElementAttribute("Service")]
        public System.Collections.ObjectModel.Collection<ServiceType> Service {
            get {
                return this._service;
            }
            set {
                this._service = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ServiceSpecified {
            get {
                return Service != null && Service.Count != 0;        }
        }

        [System.Xml.Serialization.XmlElementAttribute("ServiceInformation")]
        public string ServiceInformation {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Comment")]
        public System.Collections.ObjectModel.Collection<string> Comment {
            get {
                return this._comment;
            }
            set {
                this._comment = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CommentSpecified {
            get {
                return Comment != null && Comment.Count != 0;        }
        }

        [System.Xml.Serialization.XmlElementAttribute("Details")]
        public System.Collections.ObjectModel.Collection<DetailsType> Details {
            get {
                return this._details;
            }
            set {
                this._details = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DetailsSpecified {
            get {
                return Details != null && Details.Count != 0;        }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("issueDate", DataType="date")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public System.DateTime IssueDateValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool IssueDateValueSpecified {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> IssueDate {
            get {
                if ((IssueDateValueSpecified == true)) {
                    return IssueDateValue;
                }
                else {
                    return new System.Nullable<System.DateTime>();
                }
            }
            set {
                IssueDateValue = value.GetValueOrDefault();
                if (value.HasValue) {
                    IssueDateValueSpecified = true;
                }
                else {
                    IssueDateValueSpecified = false;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("issuedBy")]
        public string IssuedBy {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("language")]
        public string Language {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("MessageVersion")]
        public string MessageVersion {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.e2b.no/XMLSchema")]
    public class BookingAgentType {
        
        private System.Collections.ObjectModel.Collection<ContactType> _contact;

        [System.Xml.Serialization.XmlElementAttribute("Coded")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string Coded {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Name")]
        public string Name {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("PostalAddress")]
        public FlexAddressType PostalAddress {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("NoPostalAddress")]
        public NoPostalAddressType NoPostalAddress {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Reference")]
        public string Reference {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("IATANumber")]
        public string IATANumber {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Contact")]
        public System.Collections.ObjectModel.Collection<ContactType> Contact {
            get {
                return this._contact;
            }
            set {
                this._contact = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ContactSpecified {
            get {
                return Contact != null && Contact.Count != 0;        }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.e2b.no/XMLSchema")]
    public class BookingIdentifierType {
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("version")]
        public string Version {
            get;
            set;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.e2b.no/XMLSchema")]
    public class BookingInformationType {
        
        [System.Xml.Serialization.XmlElementAttribute("BookingIdentifier")]
        [System.ComponentModel.DataAnnotations.Required()]
        public BookingIdentifierType BookingIdentifier {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("BookingAgent")]
        public BookingAgentType BookingAgent {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Category", IsNullable=true)]
        public CategoryType Category {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("GroupName")]
        public string GroupName {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("GroupLeader")]
        public string GroupLeader {
            get;
            set;
        }
    }
}
