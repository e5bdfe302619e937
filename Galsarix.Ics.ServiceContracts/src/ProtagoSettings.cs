using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Adds nothing to SqlSettings but gives this system its own contract type.
    /// </summary>
    [DataContract]
    public class ProtagoSettings : SqlSettings
    { }
}
