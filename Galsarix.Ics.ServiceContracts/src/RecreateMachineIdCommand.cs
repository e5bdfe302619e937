/*
 * Serializable client command that adds nothing to what ClientCommand defines.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class RecreateMachineIdCommand : ClientCommand
    {
    }
}
