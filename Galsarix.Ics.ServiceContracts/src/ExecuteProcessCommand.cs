using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class ExecuteProcessCommand : ClientCommand
    {
        public ExecuteProcessCommand()
        {

        }

        /// <summary>
        /// Arguments, directory and timeout may all be null; only the executable path is required.
        /// </summary>
        public ExecuteProcessCommand(string executablePath, string? arguments, string? workingDirectory, TimeSpan? timeout)
        {
            ExecutablePath = executablePath;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
            Timeout = timeout;
        }
        /// <summary>
        /// The filename of the executable or batch file to run.
        /// </summary>
        [DataMember]
        public string ExecutablePath { get; set; } = null!;

        /// <summary>
        /// The arguments to the process, or the content of the script file.
        /// </summary>
        [DataMember]
        public string? Arguments { get; set; }

        [DataMember]
        public string? WorkingDirectory { get; set; }

        /// <summary>
        /// Separate from the base CommandTimeout and specific to the process run.
        /// </summary>
        [DataMember]
        public TimeSpan? Timeout { get; set; }

        [DataMember]
        public long? ScheduleId { get; set; }
    }
}
