namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Diagnostics;
    using System.ServiceProcess;

    using Galsarix.Ics.ServiceContracts;

    /// <summary>
    /// Sets the start mode of a service, starts, stops or restarts it, and posts the service as it then is.
    /// Status and StartMode carry the names that <see cref="DetectServicesCommand"/> posts.
    /// </summary>
    public class ManageServiceCommand : CommandBase<ServiceContracts.ManageServiceCommand>
    {
        private readonly IErrorHandling _errorHandling;
        private readonly ICommandProcessor _commandProcessor;

        public ManageServiceCommand(IErrorHandling errorHandling, ICommandProcessor commandProcessor)
        {
            this._errorHandling = errorHandling;
            this._commandProcessor = commandProcessor;
        }

        protected override void OnExecute(Client client, ServiceContracts.ManageServiceCommand clientCommand)
        {
            try
            {
                if (!string.IsNullOrEmpty(clientCommand.StartMode))
                {
                    SetStartMode(clientCommand.ServiceName, (ServiceStartMode)Enum.Parse(typeof(ServiceStartMode), clientCommand.StartMode, true));
                }

                Service[] services;
                using (var service = new ServiceController(clientCommand.ServiceName))
                {
                    var timeout = clientCommand.CommandTimeout ?? TimeSpan.FromMinutes(1);
                    var stop = clientCommand.Restart || string.Equals(clientCommand.Status, ServiceControllerStatus.Stopped.ToString(), StringComparison.OrdinalIgnoreCase);
                    var start = clientCommand.Restart || string.Equals(clientCommand.Status, ServiceControllerStatus.Running.ToString(), StringComparison.OrdinalIgnoreCase);

                    if (stop && service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    }

                    if (start && service.Status != ServiceControllerStatus.Running)
                    {
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    }

                    services = new[] { DetectServicesCommand.AsService(service) };
                }

                ClientCommand newCommand = null;
                client.Run(c => { newCommand = c.Service.PostServiceInformation(c.Session.SessionData.Id, services); });
                this._commandProcessor.ProcessCommand(newCommand);
            }
            catch (Exception ex)
            {
                this._errorHandling.Report(ex, "Failed to manage service " + clientCommand.ServiceName);
            }

            ClientCommand nextCommand = null;
            client.Run(c => { nextCommand = c.Service.CommandFinished(c.Session.SessionData.Id, null, clientCommand.CommandId); });
            this._commandProcessor.ProcessCommand(nextCommand);
        }

        /// <summary>The service controller cannot change the start mode, so the service manager's own tool does.</summary>
        private static void SetStartMode(string serviceName, ServiceStartMode startMode)
        {
            var start = new[] { "boot", "system", "auto", "demand", "disabled" }[(int)startMode];
            using (var process = Process.Start(new ProcessStartInfo("sc.exe", "config \"" + serviceName + "\" start= " + start) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception("sc.exe failed with exit code " + process.ExitCode + " to set start mode " + startMode + " of service " + serviceName);
                }
            }
        }
    }
}
