using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Instructs the service to stop processing further commands. Result is finished immediately, then the service will stop itself.
    /// </summary>
    [DataContract]
    public class DisableServiceCommand : ClientCommand
    {
    }
}
