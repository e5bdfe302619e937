using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    public interface ITravelGroup
    {
        [Description("Travel by Sea shipname Travel by Air flightnumber Travel by bus busidentifier Travel by train trainidentifier")]
        string TravelUnit { get; set; }

        DateTime? IssueDate { get; set; }

        string PNR { get; set; }

        string BookingIdentifier { get; set; }

        CompanyType Company { get; set; }

        DestinationType Destinations { get; set; }

        long? NumberOfPassengers { get; set; }

        Collection<RoomType> Cabins { get; }

        Collection<RoomType> Seats { get; }

        PassengersType Passengers { get; set; }

        Collection<ServiceType> Service { get; }

        string ServiceInformation { get; set; }

        Collection<string> Comment { get; }
    }
}
