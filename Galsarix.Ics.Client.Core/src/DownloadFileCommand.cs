namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Net;

    using Galsarix.Ics.ServiceContracts;

    /// <summary>Downloads a file from <see cref="ServiceContracts.DownloadFileCommand.FromUrl"/> to <see cref="ServiceContracts.DownloadFileCommand.ToPath"/>.</summary>
    public class DownloadFileCommand : CommandBase<ServiceContracts.DownloadFileCommand>
    {
        private readonly IErrorHandling _errorHandling;
        private readonly ICommandProcessor _commandProcessor;

        public DownloadFileCommand(IErrorHandling errorHandling, ICommandProcessor commandProcessor)
        {
            this._errorHandling = errorHandling;
            this._commandProcessor = commandProcessor;
        }

        protected override void OnExecute(Client client, ServiceContracts.DownloadFileCommand clientCommand)
        {
            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.DownloadFile(clientCommand.FromUrl, clientCommand.ToPath);
                }
            }
            catch (Exception ex)
            {
                this._errorHandling.Report(ex, "Failed to download " + clientCommand.FromUrl + " to " + clientCommand.ToPath);
            }

            ClientCommand nextCommand = null;
            client.Run(c => { nextCommand = c.Service.CommandFinished(c.Session.SessionData.Id, null, clientCommand.CommandId); });
            this._commandProcessor.ProcessCommand(nextCommand);
        }
    }
}
