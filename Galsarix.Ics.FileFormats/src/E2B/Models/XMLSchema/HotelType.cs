using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema 
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("HotelType", Namespace="http://www.e2b.no/XMLSchema")]
    public class HotelType
    {
        private Collection<ServiceType> _service;
        private Collection<string> _comment;
        private Collection<DetailsType> _details;
        [System.Xml.Serialization.XmlElementAttribute("BookingIdentifier")]
        public string BookingIdentifier
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Hotel")]
        [System.ComponentModel.DataAnnotations.Required()]
        public CompanyType Hotel
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Arrival")]
        [System.ComponentModel.DataAnnotations.Required()]
        public DateTimeType Arrival
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Departure")]
        [System.ComponentModel.DataAnnotations.Required()]
        public DateTimeType Departure
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("NumberOfGuests")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long NumberOfGuestsValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool NumberOfGuestsValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore()]
        public long? NumberOfGuests
        {
            get
            {
                if (this.NumberOfGuestsValueSpecified)
                {
                    return this.NumberOfGuestsValue;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.NumberOfGuestsValue = value.GetValueOrDefault();
                this.NumberOfGuestsValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Rooms")]
        public RoomType Rooms
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Service")]
        public Collection<ServiceType> Service
        {
            get
            {
                return this._service;
            }
            set
            {
                this._service = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool ServiceSpecified
        {
            get
            {
                return ((this.Service != null) 
                            && (this.Service.Count != 0));
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("ServiceInformation")]
        public string ServiceInformation
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Comment")]
        public Collection<string> Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool CommentSpecified
        {
            get
            {
                return ((this.Comment != null) && (this.Comment.Count != 0));
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Details")]
        public Collection<DetailsType> Details
        {
            get
            {
                return this._details;
            }
            set
            {
                this._details = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool DetailsSpecified
        {
            get
            {
                return ((this.Details != null) 
                            && (this.Details.Count != 0));
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Summary")]
        public SummaryType Summary
        {
            get;
            set;
        }
    }
}
