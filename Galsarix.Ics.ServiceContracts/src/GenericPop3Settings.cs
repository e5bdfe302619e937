/*
 * Settings for fetching files as e-mail attachments over POP3: server, port, SSL and credentials,
 * sender and recipient address filters, a file name filter, the file reader implementation and its
 * settings, date cutoffs, an attachment archive path and a zip password. It derives directly from
 * SystemSettings rather than the file server base, so it repeats several of that base's members
 * under the same names.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class GenericPop3Settings : SystemSettings
    {

        [DataMember]
        public string Pop3ServerName { get; set; }


        /// <summary>
        /// Not nullable, unlike the Port of the FTP and SFTP settings, so an unset value
        /// deserializes as 0.
        /// </summary>
        [DataMember]
        public int Pop3PortNumber { get; set; }


        [DataMember]
        public bool Pop3UseSsl { get; set; }


        [DataMember]
        public string Pop3Username { get; set; }


        [DataMember]
        public string Pop3Password { get; set; }

        [DataMember]
        public string FileReaderImplementation { get; set; }

        [DataMember]
        public Property[] FileReaderSettings { get; set; }


        [DataMember]
        public int? CodePage { get; set; }


        [DataMember]
        public DateTime? FilesFromDate { get; set; }


        [DataMember]
        public DateTime? StartDate { get; set; }

        [DataMember]
        public bool ReadFromArchive { get; set; }


        [DataMember]
        public string AttachmentArchivePath { get; set; }


        [DataMember]
        public string RecipientAddressFilter { get; set; }


        [DataMember]
        public string SenderAddressFilter { get; set; }

        [DataMember]
        public string FileNameFilter { get; set; }

        [DataMember]
        public string ZipPassword { get; set; }
        [DataMember]
        public string PrintedDocumentPathFormat { get; set; }
    }
}
