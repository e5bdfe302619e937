/*
 * Contract for objects that carry an XML header, a status and a relative API endpoint.
 */
namespace Galsarix.Ics.FileFormats.VitariConnect.VismaBusiness
{
    public interface IVitariConnectApiObject
    {
        string GetRelativeApiEndpoint();

        VitariConnectXmlHeader Header { get; set; }

        VitariConnectStatus Status { get; set; }
    }
}
