using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.ComponentModel.DataAnnotations;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
[Serializable()]
[DesignerCategory("code")]
[XmlType("ServiceType", Namespace="http://www.e2b.no/XMLSchema")]
[DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
public class ServiceType
{
    
    /// <summary>
    /// Booking reference number.
    /// </summary>
    [XmlElement("BookingIdentifier")]
    public string BookingIdentifier { get; set; }
    
    /// <summary>
    /// Specification of sender and receiver of the freight advice.
    /// </summary>
    [XmlElement("Company")]
    public CompanyType Company { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("Date", DataType="date")]
    public DateTime DateValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool DateValueSpecified { get; set; }

    [XmlIgnore]
    public DateTime? Date
    {
        get => DateValueSpecified ? this.DateValue : (DateTime?)null;
        set
        {
            this.DateValue = value.GetValueOrDefault();
            this.DateValueSpecified = value.HasValue;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("Time", DataType="time")]
    public DateTime TimeValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool TimeValueSpecified { get; set; }

    [XmlIgnore]
    public DateTime? Time
    {
        get => TimeValueSpecified ? this.TimeValue : (DateTime?)null;
        set
        {
            this.TimeValue = value.GetValueOrDefault();
            this.TimeValueSpecified = value.HasValue;
        }
    }
    
    /// <summary>
    /// General Information - ex: PickUp/Delivery-point.
    /// </summary>
    [Required]
    [XmlElement("Information")]
    public Collection<InformationType> Information
    {
        get => this._information;
        set => this._information = value;
    }
    
    /// <summary>
    /// Guest name (In a telephone-bill or hotel folio).
    /// </summary>
    [XmlElement("GuestName")]
    public Collection<PassengerType> GuestName
    {
        get => this._guestName;
        set => this._guestName = value;
    }

    [XmlIgnore]
    public bool GuestNameSpecified => this.GuestName != null && this.GuestName.Count > 0;
    
    /// <summary>
    /// Comment.
    /// </summary>
    [XmlElement("Comment")]
    public Collection<string> Comment
    {
        get => this._comment;
        set => this._comment = value;
    }

    [XmlIgnore]
    public bool CommentSpecified => this.Comment != null && this.Comment.Count > 0;
    
    /// <summary>
    /// Invoice rows related to 'typeService'
    /// </summary>
    [XmlElement("Details")]
    public Collection<DetailsType> Details
    {
        get => this._details;
        set => this._details = value;
    }

    [XmlIgnore]
    public bool DetailsSpecified => this.Details != null && this.Details.Count > 0;
    
    /// <summary>
    /// Summary of the invoice rows related to 'typeService'.
    /// </summary>
    [XmlElement("Summary")]
    public SummaryType Summary { get; set; }
    
    [XmlAttribute("typeService")]
    public string TypeService { get; set; }
    
    [XmlIgnore]
    private Collection<InformationType> _information;
    
    [XmlIgnore]
    private Collection<PassengerType> _guestName;
    
    [XmlIgnore]
    private Collection<string> _comment;
    
    [XmlIgnore]
    private Collection<DetailsType> _details;
}
}
