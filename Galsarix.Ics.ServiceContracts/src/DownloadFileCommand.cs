using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Initiates the download of a file. Used when there is a callback that needs to be initiated to be able to start the download in a stream fashion.
    /// </summary>
    [DataContract]
    public class DownloadFileCommand : ClientCommand
    {
        /// <summary>
        /// From source
        /// </summary>
        [DataMember]
        public string FromUrl { get; set; } = null!;

        /// <summary>
        /// Location on client machine
        /// </summary>
        [DataMember]
        public string ToPath { get; set; } = null!;
    }
}
