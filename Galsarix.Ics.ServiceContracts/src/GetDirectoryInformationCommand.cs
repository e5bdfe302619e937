/*
 * Command describing a directory read: a path and filter, optional per-file and total size caps,
 * an optional modified-date window and an OpenSafely switch.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class GetDirectoryInformationCommand : ClientCommand
    {
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string Filter { get; set; }


        /// <summary>
        /// Null leaves the cap unset; as an int it cannot exceed int.MaxValue.
        /// </summary>
        [DataMember]
        public int? MaxFileSize { get; set; }


        [DataMember]
        public int? MaxTotalFileSize { get; set; }

        [DataMember]
        public DateTime? FirstModifiedDate { get; set; }

        [DataMember]
        public DateTime? LastModifiedDate { get; set; }

        [DataMember]
        public bool OpenSafely { get; set; }
    }
}
