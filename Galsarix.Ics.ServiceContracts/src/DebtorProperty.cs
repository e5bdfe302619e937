using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// A key value pair, used when additional properties on an entity is unknown when designing the client.
    /// </summary>
    [DataContract]
    public class DebtorProperty : StringProperty
    {
    }
}
