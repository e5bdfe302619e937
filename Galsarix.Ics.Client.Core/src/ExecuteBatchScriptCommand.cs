namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.IO;

    using Galsarix.Ics.ServiceContracts;

    /// <summary>
    /// Writes the script to a batch file and runs it with the command interpreter through
    /// <see cref="ExecuteProcessCommand"/>.
    /// </summary>
    public class ExecuteBatchScriptCommand : CommandBase<ServiceContracts.ExecuteBatchScriptCommand>
    {
        private readonly IErrorHandling _errorHandling;
        private readonly ICommandProcessor _commandProcessor;

        public ExecuteBatchScriptCommand(IErrorHandling errorHandling, ICommandProcessor commandProcessor)
        {
            this._errorHandling = errorHandling;
            this._commandProcessor = commandProcessor;
        }

        protected override void OnExecute(Client client, ServiceContracts.ExecuteBatchScriptCommand clientCommand)
        {
            var scriptPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bat");
            try
            {
                File.WriteAllText(scriptPath, clientCommand.Script);

                // The timeout is given in seconds; the interpreter runs in the working directory, or else beside the script.
                var errors = new LogExceptionsErrorReporting();
                this._commandProcessor.ProcessCommand(
                    new ServiceContracts.ExecuteProcessCommand(
                        "cmd.exe",
                        "/c \"" + scriptPath + "\"",
                        clientCommand.WorkingDirectory ?? Path.GetDirectoryName(scriptPath),
                        clientCommand.Timeout == null ? (TimeSpan?)null : TimeSpan.FromSeconds(clientCommand.Timeout.Value)),
                    errors);
                foreach (var error in errors)
                {
                    this._errorHandling.Report(error, "Failed to execute batch script");
                }
            }
            finally
            {
                File.Delete(scriptPath);
            }

            ClientCommand nextCommand = null;
            client.Run(c => { nextCommand = c.Service.CommandFinished(c.Session.SessionData.Id, null, clientCommand.CommandId); });
            this._commandProcessor.ProcessCommand(nextCommand);
        }
    }
}
