using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    // Just for backwards compatibility with old clients
    [DataContract]
    [System.Obsolete("Just for backwards compatibility with old clients")]
    public class Payment
    { }
}
