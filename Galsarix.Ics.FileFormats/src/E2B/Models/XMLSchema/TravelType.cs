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
    [System.Xml.Serialization.XmlTypeAttribute("TravelType", Namespace="http://www.e2b.no/XMLSchema")]
    public class TravelType : ITravelGroup, IVehicleGroup {
        
        /// <remarks/>
        [XmlElement("TravelUnit")]
        [Description("Travel by Sea shipname Travel by Air flightnumber Travel by bus busidentifier Travel by train trainidentifier")]
        public string TravelUnit { get; set; }
        
        /// <remarks/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement("IssueDate", DataType="date")]
        public DateTime IssueDateValue { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool IssueDateValueSpecified { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        public DateTime? IssueDate {
            get {
                if (this.IssueDateValueSpecified) {
                    return IssueDateValue;
                }
                else {
                    return default(DateTime?);
                }
            }
            set {
                IssueDateValue = value.GetValueOrDefault();
                IssueDateValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [XmlElement("PNR")]
        public string PNR { get; set; }
        
        /// <remarks/>
        [XmlElement("BookingIdentifier")]
        public string BookingIdentifier { get; set; }
        
        /// <remarks/>
        [XmlElement("Company")]
        public CompanyType Company { get; set; }
        
        /// <remarks/>
        [Required]
        [XmlElement("Destinations")]
        public DestinationType Destinations { get; set; }
        
        /// <remarks/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement("NumberOfPassengers")]
        public long NumberOfPassengersValue { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool NumberOfPassengersValueSpecified { get; set; }
        
        /// <remarks/>
        [XmlIgnore()]
        public long? NumberOfPassengers {
            get {
                if (this.NumberOfPassengersValueSpecified) {
                    return NumberOfPassengersValue;
                }
                else {
                    return default(long?);
                }
            }
            set {
                NumberOfPassengersValue = value.GetValueOrDefault();
                NumberOfPassengersValueSpecified = value.HasValue;
            }
        }
        
        [XmlIgnore]
        Collection<RoomType> _cabins;
        
        /// <remarks/>
        [XmlElement("Cabins")]
        public Collection<RoomType> Cabins { 
            get {
                return _cabins;
            }
            set {
                _cabins = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnore]
        public bool CabinsSpecified {
            get {
                return Cabins != null && Cabins.Count != 0;
            }
        }
        
        [XmlIgnore]
        Collection<RoomType> _seats;
        
        /// <remarks/>
        [XmlElement("Seats")]
        public Collection<RoomType> Seats { 
            get {
                return _seats;
            }
            set {
                _seats = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnore]
        public bool SeatsSpecified {
            get {
                return Seats != null && Seats.Count != 0;
            }
        }
        
        /// <remarks/>
        [XmlElement("Passengers")]
        public PassengersType Passengers { get; set; }
        
        [XmlIgnore]
        Collection<ServiceType> _service;
        
        /// <remarks/>
        [XmlElement("Service")]
        public Collection<ServiceType> Service { 
            get {
                return _service;
            }
            set {
                _service = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnore]
        public bool ServiceSpecified {
            get {
                return Service != null && Service.Count != 0;
            }
        }
        
        /// <remarks/>
        [XmlElement("ServiceInformation")]
        public string ServiceInformation { get; set; }
        
        [XmlIgnore]
        Collection<string> _comment;
        
        /// <remarks/>
        [XmlElement("Comment")]
        public Collection<string> Comment { 
            get {
                return _comment;
            }
            set {
                _comment = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnore]
        public bool CommentSpecified {
            get {
                return Comment != null && Comment.Count != 0;
            }
        }
        
        /// <remarks/>
        [XmlElement("CarsCoded")]
        public string CarsCoded { get; set; }
        
        [XmlIgnore]
        Collection<VehichleType> _car;
        
        /// <remarks/>
        [XmlElement("Car")]
        public Collection<VehichleType> Car { 
            get {
                return _car;
            }
            set {
                _car = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnore]
        public bool CarSpecified {
            get {
                return Car != null && Car.Count != 0;
            }
        }
        
        [XmlIgnore]
        Collection<CarCaravanType> _carCaravan;
        
        /// <remarks/>
        [XmlElement("CarCaravan")]
        public Collection<CarCaravanType> CarCaravan { 
            get {
                return _carCaravan;
            }
            set {
                _carCaravan = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnore]
        public bool CarCaravanSpecified {
            get {
                return CarCaravan != null && CarCaravan.Count != 0;
            }
        }
        
        [XmlIgnore]
        Collection<DetailsType> _details;
        
        /// <remarks/>
        [XmlElement("Details")]
        public Collection<DetailsType> Details { 
            get {
                return _details;
            }
            set {
                _details = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnore]
        public bool DetailsSpecified {
            get {
                return Details != null && Details.Count != 0;
            }
        }
        
        /// <remarks/>
        [XmlElement("Summary")]
        public SummaryType Summary { get; set; }
        
        /// <remarks/>
        [XmlAttribute("typeTravel")]
        public string TypeTravel { get; set; }
    }
}
