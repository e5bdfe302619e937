/*
 * Carries a file's content as a byte array, which may be null.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class DownloadFileInformation
    {
        [DataMember]
        public byte[]? File { get; set; }
    }
}
