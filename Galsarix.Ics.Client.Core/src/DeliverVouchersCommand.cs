namespace Galsarix.Ics.Client.Core
{
    using System;

    using Galsarix.Ics.ServiceContracts;

    using Unity;

    /// <summary>
    /// Gets a batch of vouchers from the server, delivers it through the connector's
    /// <see cref="IDeliverVouchers{TSystemSettings}"/> and registers the booking result, which ends the command.
    /// </summary>
    public class DeliverVouchersCommand : CommandBase<ServiceContracts.DeliverVouchersCommand>
    {
        private readonly IUnityContainer _unityContainer;
        private readonly IErrorHandling _errorHandling;
        private readonly ICommandProcessor _commandProcessor;

        public DeliverVouchersCommand(IUnityContainer unityContainer, IErrorHandling errorHandling, ICommandProcessor commandProcessor)
        {
            this._unityContainer = unityContainer;
            this._errorHandling = errorHandling;
            this._commandProcessor = commandProcessor;
        }

        protected override void OnExecute(Client client, ServiceContracts.DeliverVouchersCommand clientCommand)
        {
            try
            {
                IcsBatch batch = null;
                client.Run(c => { batch = c.Service.GetVouchers(c.Session.SessionData.Id, clientCommand.BatchId, clientCommand.ScheduleId); });

                Type implementationType;
                var implementation = this.GetImplementation(clientCommand.SystemSettings, typeof(IDeliverVouchers<>), this._unityContainer, out implementationType);

                // A connector may deliver without a result to tell of.
                var result = this.ExecuteDynamically<BookPaymentsResult>(implementation, implementationType, "DeliverVouchers", new object[] { batch.Invoices })
                    ?? new BookPaymentsResult();

                ClientCommand nextCommand = null;
                client.Run(
                    c =>
                    {
                        nextCommand = c.Service.RegisterBookPaymentResult(
                            c.Session.SessionData.Id,
                            clientCommand.BatchId,
                            clientCommand.SourceId,
                            result,
                            clientCommand.ScheduleId,
                            clientCommand.CommandId);
                    });

                this._commandProcessor.ProcessCommand(nextCommand);
            }
            catch (Exception ex)
            {
                this._errorHandling.Report(ex, "Failed to deliver vouchers of batch " + clientCommand.BatchId, clientCommand.ScheduleId);
            }
        }
    }
}
