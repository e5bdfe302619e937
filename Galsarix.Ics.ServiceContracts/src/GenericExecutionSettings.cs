/*
 * Settings for running an external program and reading what it produces: the executable, its
 * working directory and arguments, a log file and its encoding, the file reader implementation
 * with its settings, an optional code page and timeout, a printed document path format and a start
 * date.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class GenericExecutionSettings : SystemSettings
    {
        [DataMember]
        public string ExecutablePath { get; set; }


        [DataMember]
        public string ExecutableWorkingDirectory { get; set; }


        [DataMember]
        public string ExecutableArguments { get; set; }

        [DataMember]
        public string LogFilePath { get; set; }

        /// <summary>
        /// A plain int, unlike the nullable CodePage below, so an unset value deserializes as 0.
        /// </summary>
        [DataMember]
        public int LogFileEncoding { get; set; }

        [DataMember]
        public string FileReaderImplementation { get; set; }

        [DataMember]
        public Property[] FileReaderSettings { get; set; }


        [DataMember]
        public int? CodePage { get; set; }


        [DataMember]
        public int? Timeout { get; set; }

        [DataMember]
        public string PrintedDocumentPathFormat { get; set; }

        [DataMember]
        public DateTime? StartDate { get; set; }
    }
}
