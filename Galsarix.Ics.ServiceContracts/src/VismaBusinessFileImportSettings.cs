/*
 * System settings holding an executable path, a client number and login credentials, serialized as
 * a data contract derived from SystemSettings.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class VismaBusinessFileImportSettings :  SystemSettings
    {
        [DataMember]
        public string ExecutablePath { get; set; }

        [DataMember]
        public string ClientNumber { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }
    }
}
