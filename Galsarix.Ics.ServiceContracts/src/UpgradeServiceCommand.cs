/*
 * Client command that carries a Uri alongside the inherited ClientCommand members.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class UpgradeServiceCommand : ClientCommand
    {
        [DataMember]
        public System.Uri Uri { get; set; }
    } // class
}
