/*
 * Carries no data; the command type itself is the whole message.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class InvalidSessionCommand : ClientCommand
    {
    }
}
