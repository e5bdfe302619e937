/*
 * Settings for reading vouchers from a folder: where to look, which files match, whether to
 * recurse, from which dates, a printed document path format and whether zip archives are unpacked
 * and then deleted. It extends SystemSettings and implements IZipSettings from the file-format
 * library, so an instance can be passed wherever that interface is expected.
 */
using Galsarix.Ics.FileFormats;
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class FileSettings : SystemSettings, IZipSettings
    {
        [DataMember]
        public DateTime? FilesFromDate { get; set; }
        [DataMember]
        public DateTime? StartDate { get; set; }
        [DataMember]
        public string SourceFolder { get; set; }
        [DataMember]
        public string FileFilter { get; set; }
        [DataMember]
        public bool SourceFolderRecursive { get; set; }
        [DataMember]
        public string? PrintedDocumentPathFormat { get; set; }
        [DataMember]
        public bool UnzipFiles { get; set; }
        [DataMember]
        public string? ZipPassword { get; set; }
        [DataMember]
        public bool DeleteZipFilesAfterUnzipping { get; set; }
    }
}
