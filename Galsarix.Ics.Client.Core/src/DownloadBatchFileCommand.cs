namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.IO;

    using Galsarix.Ics.ServiceContracts;

    /// <summary>Downloads a batch file from the server to <see cref="ServiceContracts.DownloadBatchFileCommand.ToPath"/>.</summary>
    public class DownloadBatchFileCommand : CommandBase<ServiceContracts.DownloadBatchFileCommand>
    {
        private readonly IErrorHandling _errorHandling;
        private readonly ICommandProcessor _commandProcessor;

        public DownloadBatchFileCommand(IErrorHandling errorHandling, ICommandProcessor commandProcessor)
        {
            this._errorHandling = errorHandling;
            this._commandProcessor = commandProcessor;
        }

        protected override void OnExecute(Client client, ServiceContracts.DownloadBatchFileCommand clientCommand)
        {
            try
            {
                // The command itself is the request, so the server sees BatchFileId, ValidTo and Secret.
                DownloadFileInformation information = null;
                client.Run(c => { information = c.Service.DownloadFile(c.Session.SessionData.Id, new DownloadFileRequest { Command = clientCommand }); });

                var directory = Path.GetDirectoryName(clientCommand.ToPath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Overwrite replaces the file, otherwise the content is appended to it.
                var file = information.File ?? new byte[0];
                using (var stream = new FileStream(clientCommand.ToPath, clientCommand.Overwrite ? FileMode.Create : FileMode.Append))
                {
                    stream.Write(file, 0, file.Length);
                }
            }
            catch (Exception ex)
            {
                this._errorHandling.Report(ex, "Failed to download " + clientCommand, clientCommand.ScheduleId);
            }

            ClientCommand nextCommand = null;
            client.Run(c => { nextCommand = c.Service.CommandFinished(c.Session.SessionData.Id, clientCommand.ScheduleId, clientCommand.CommandId); });
            this._commandProcessor.ProcessCommand(nextCommand);
        }
    }
}
