/*
 * Describes one file as a data contract: its name, size, last-modified time and its raw bytes in
 * Data.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class FileInformation
    {
        [DataMember]
        public string Name { get; set; }


        /// <summary>
        /// An int, so sizes above int.MaxValue bytes (2,147,483,647) cannot be held.
        /// </summary>
        [DataMember]
        public int Size { get; set; }


        [DataMember]
        public DateTime ModifiedDate { get; set; }

        [DataMember]
        public byte[] Data { get; set; }
    }
}
