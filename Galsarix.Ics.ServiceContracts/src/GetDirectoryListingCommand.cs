/*
 * Command for listing a directory tree, bounded by recursion depth and by folder and file counts;
 * the bounds are plain ints, so unset ones arrive as 0.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class GetDirectoryListingCommand : ClientCommand
    {
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public int MaxRecursiveLevels { get; set; }

        [DataMember]
        public int MaxFolders { get; set; }

        [DataMember]
        public int MaxFiles { get; set; }
    }
}
