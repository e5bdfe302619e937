/*
 * Folder settings from FileSettings plus the file reader implementation, its settings and an
 * optional code page, as the other generic sources carry.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class GenericFileSettings : FileSettings
    {
        [DataMember]
        public string FileReaderImplementation { get; set; }

        [DataMember]
        public Property[] FileReaderSettings { get; set; }

        [DataMember]
        public int? CodePage { get; set; }
    }
}
