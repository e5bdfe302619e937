/*
 * Abstract base for settings that pull files from a remote server; the FTP and SFTP settings
 * derive from it and add a port and protocol options. It holds the address and credentials, the
 * file reader implementation and its settings, archive and file name filter options, a zip
 * password, date cutoffs and a printed document path format.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public abstract class GenericFileServerSettings : SystemSettings
    {
        [DataMember]
        public string ServerAddress { get; set; }


        [DataMember]
        public string ServerUsername { get; set; }


        [DataMember]
        public string ServerPassword { get; set; }

        [DataMember]
        public string FileReaderImplementation { get; set; }

        [DataMember]
        public Property[] FileReaderSettings { get; set; }


        [DataMember]
        public int? CodePage { get; set; }

        [DataMember]
        public bool ReadFromArchive { get; set; }


        [DataMember]
        public string ArchiveFolder { get; set; }


        [DataMember]
        public string FileNameFilter { get; set; }

        [DataMember]
        public string ZipPassword { get; set; }


        [DataMember]
        public DateTime? FilesFromDate { get; set; }

        [DataMember]
        public DateTime? StartDate { get; set; }

        [DataMember]
        public string PrintedDocumentPathFormat { get; set; }
    }
}
