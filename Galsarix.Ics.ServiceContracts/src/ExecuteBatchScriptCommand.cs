/*
 * Command carrying a batch script for the client to run, with an optional timeout and working
 * directory. The three constructors fill none, only the script, or all three members.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class ExecuteBatchScriptCommand : ClientCommand
    {
        public ExecuteBatchScriptCommand()
        {

        }

        public ExecuteBatchScriptCommand(string script)
        {
            Script = script;
        }

        public ExecuteBatchScriptCommand(string script, int? timeOutSeconds, string workingDirectory)
        {
            Script = script;
            Timeout = timeOutSeconds;
            WorkingDirectory = workingDirectory;
        }

        [DataMember]
        public string Script { get; set; } = null!;

        /// <summary>
        /// The constructor fills this from a parameter named timeOutSeconds. Unlike the TimeSpan
        /// timeout on ExecuteProcessCommand, it is a plain int.
        /// </summary>
        [DataMember]
        public int? Timeout { get; set; }

        [DataMember]
        public string? WorkingDirectory { get; set; }
    }
}
