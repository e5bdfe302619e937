/*
 * Command for drive information that carries only a title string.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class GetDriveInformationCommand : ClientCommand
    {
        [DataMember]
        public string Title { get; set; }
    }
}
