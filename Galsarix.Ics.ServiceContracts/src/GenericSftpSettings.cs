/*
 * SFTP variant of the file server settings, adding an optional port and a private key path.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class GenericSftpSettings : GenericFileServerSettings
    {
        [DataMember]
        public int? Port { get; set; }

        [DataMember]
        public string PrivateKeyPath { get; set; }
    }
}
