using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class DownloadBatchFileCommand : ClientCommand
    {
        /// <summary>
        /// Schedule id, if this command is run as scheduled.
        /// </summary>
        [DataMember]
        public long? ScheduleId { get; set; }

        /// <summary>
        /// Id of the File to download
        /// </summary>
        [DataMember]
        public long BatchFileId { get; set; }

        /// <summary>
        /// When the url may be used
        /// </summary>
        [DataMember]
        public DateTime ValidTo { get; set; }

        /// <summary>
        /// Local path on client machine to store file.
        /// </summary>
        [DataMember]
        public string ToPath { get; set; } = null!;

        /// <summary>
        /// Sent with the command alongside BatchFileId and ValidTo.
        /// </summary>
        [DataMember]
        public string? Secret { get; set; }

        /// <summary>
        /// Overwrite existing file, or append (e.g for join-stuff)
        /// </summary>
        [DataMember]
        public bool Overwrite { get; set; }

        /// <summary>
        /// Includes BatchFileId and ToPath so log lines show which file went where.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + " " + CommandId + ", batch file " + BatchFileId + " to " + ToPath;
        }
    }
}
