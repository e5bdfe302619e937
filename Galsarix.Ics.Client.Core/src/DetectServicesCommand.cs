namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Linq;
    using System.ServiceProcess;

    using Galsarix.Ics.ServiceContracts;

    /// <summary>Posts the services of this machine whose name or display name contains the filter.</summary>
    public class DetectServicesCommand : CommandBase<ServiceContracts.DetectServicesCommand>
    {
        private readonly IErrorHandling _errorHandling;
        private readonly ICommandProcessor _commandProcessor;

        public DetectServicesCommand(IErrorHandling errorHandling, ICommandProcessor commandProcessor)
        {
            this._errorHandling = errorHandling;
            this._commandProcessor = commandProcessor;
        }

        protected override void OnExecute(Client client, ServiceContracts.DetectServicesCommand clientCommand)
        {
            try
            {
                var filter = clientCommand.Filter;
                var services = ServiceController.GetServices()
                    .Where(s => string.IsNullOrEmpty(filter)
                        || s.ServiceName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
                        || s.DisplayName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(AsService)
                    .ToArray();

                ClientCommand newCommand = null;
                client.Run(c => { newCommand = c.Service.PostServiceInformation(c.Session.SessionData.Id, services); });
                this._commandProcessor.ProcessCommand(newCommand);
            }
            catch (Exception ex)
            {
                this._errorHandling.Report(ex, "Failed to detect services");
            }

            ClientCommand nextCommand = null;
            client.Run(c => { nextCommand = c.Service.CommandFinished(c.Session.SessionData.Id, null, clientCommand.CommandId); });
            this._commandProcessor.ProcessCommand(nextCommand);
        }

        public static Service AsService(ServiceController service)
        {
            return new Service
            {
                DisplayName = service.DisplayName,
                ServiceName = service.ServiceName,
                Status = service.Status.ToString(),
                StartMode = service.StartType.ToString()
            };
        }
    }
}
