/*
 * Client command carrying a source folder, a destination folder, a file filter, a flag for
 * deleting the source file and an optional watch schedule id. The second constructor sets all
 * five.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class SyncFolderContentCommand : ClientCommand
    {
        /// <summary>
        /// Leaves every string and WatchScheduleId null, and DeleteSourceFile false.
        /// </summary>
        public SyncFolderContentCommand()
        {
        }

        public SyncFolderContentCommand(string? sourceFolder, string? destinationFolder, string? fileFilter, bool deleteSourceFile, long? watchScheduleId)
        {
            SourceFolder = sourceFolder;
            DestinationFolder = destinationFolder;
            FileFilter = fileFilter;
            DeleteSourceFile = deleteSourceFile;
            WatchScheduleId = watchScheduleId;
        }

        [DataMember]
        public string? SourceFolder { get; set; }

        [DataMember]
        public string? FileFilter { get; set; }

        [DataMember]
        public string? DestinationFolder { get; set; }

        [DataMember]
        public bool DeleteSourceFile { get; set; }

        [DataMember]
        public long? WatchScheduleId { get; set; }
    }
}
