using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts.FileManager
{
    /// <summary>
    /// One drive as the client reports it; the sizes are nullable for drives that cannot be
    /// queried.
    /// </summary>
    [DataContract]
    public class Drive
    {
        /// <summary>
        /// The drive letter, including the colon.
        /// </summary>
        /// <remarks>
        /// For UNC network drives an arbitrary string is used.
        /// </remarks>
        [DataMember]
        public string Letter { get; set; }

        /// <summary>
        /// The drive letter, colon excluded.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Format { get; set; }

        [DataMember]
        public long? TotalSize { get; set; }
        /// <summary>
        /// Null when the size cannot be read, such as for a drive that is not available.
        /// </summary>
        [DataMember]
        public long? FreeSpace { get; set; }
        [DataMember]
        public bool Available { get; set; }
    }

    [DataContract]
    public class File
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime? Created { get; set; }
        /// <summary>
        /// Created is nullable but Modified is not, so every file must report a modified time.
        /// </summary>
        [DataMember]
        public DateTime Modified { get; set; }
        [DataMember]
        public long Size { get; set; }
    }

    /// <summary>
    /// A folder tree sent back from the client. Incomplete and DoesNotExist mark partial or missing
    /// results instead of raising faults.
    /// </summary>
    [DataContract]
    public class Folder
    {
        [DataMember]
        public string DriveLetter { get; set; }

        [DataMember]
        public File[] Files { get; set; }
        [DataMember]
        public Folder[] SubFolders { get; set; }

        /// <summary>
        /// Directory path, starting with backslash
        /// </summary>
        [DataMember]
        public string Path { get; set; }

        /// <summary>
        /// Name of the folder
        /// </summary>
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// Set when the listing of files or subfolders was cut short.
        /// </summary>
        [DataMember]
        public bool Incomplete { get; set; }
        [DataMember]
        public bool DoesNotExist { get; set; }
    }
}
