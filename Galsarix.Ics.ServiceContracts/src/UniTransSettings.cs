/*
 * Declares no members; everything serialized comes from SqlSettings.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class UniTransSettings : SqlSettings
    {

    }
}
