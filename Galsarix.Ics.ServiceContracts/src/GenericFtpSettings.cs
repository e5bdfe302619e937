/*
 * FTP variant of the file server settings, adding an optional port, active-mode and legacy
 * connection switches, and whether files stay on the server.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class GenericFtpSettings : GenericFileServerSettings
    {
        [DataMember]
        public int? Port { get; set; }

        [DataMember]
        public bool UseActiveMode { get; set; }

        [DataMember]
        public bool KeepFilesOnServer { get; set; }

        [DataMember]
        public bool UseLegacyConnectionMode { get; set; }
    }
}
