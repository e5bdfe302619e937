/*
 * Wraps a DownloadBatchFileCommand so it can be sent as a request message.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class DownloadFileRequest
    {
        [DataMember]
        public DownloadBatchFileCommand? Command { get; set; }
    }
}
