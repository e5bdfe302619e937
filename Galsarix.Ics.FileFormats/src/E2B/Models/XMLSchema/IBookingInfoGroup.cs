using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    public interface IBookingInfoGroup
    {
        BookingInformationType BookingInformation { get; set; }

        Collection<HotelType> HotelStay { get; }

        Collection<TravelType> Travel { get; }

        Collection<ServiceType> Service { get; }

        string ServiceInformation { get; set; }

        Collection<string> Comment { get; }
    }
}
