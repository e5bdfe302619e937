namespace Galsarix.Ics.Client.Core
{
    /// <summary>
    /// Finishes the command at once and then stops the service, so no further command is taken.
    /// </summary>
    public class DisableServiceCommand : CommandBase<ServiceContracts.DisableServiceCommand>
    {
        private readonly IServiceControl _serviceControl;

        public DisableServiceCommand(IServiceControl serviceControl)
        {
            this._serviceControl = serviceControl;
        }

        protected override void OnExecute(Client client, ServiceContracts.DisableServiceCommand clientCommand)
        {
            // The command the server returns is not processed.
            client.Run(c => c.Service.CommandFinished(c.Session.SessionData.Id, null, clientCommand.CommandId));

            this._serviceControl.StopService();
        }
    }
}
