namespace Galsarix.Ics.Client.Core
{
    using System;

    using Galsarix.Ics.ServiceContracts;

    using Unity;

    /// <summary>Gets a batch of ledger transactions from the server and books it through the connector's <see cref="IBookTransactions{TSystemSettings}"/>.</summary>
    public class BookLedgerTransactionsCommand : CommandBase<ServiceContracts.BookLedgerTransactionsCommand>
    {
        private readonly IUnityContainer _unityContainer;
        private readonly IErrorHandling _errorHandling;
        private readonly ICommandProcessor _commandProcessor;

        public BookLedgerTransactionsCommand(IUnityContainer unityContainer, IErrorHandling errorHandling, ICommandProcessor commandProcessor)
        {
            this._unityContainer = unityContainer;
            this._errorHandling = errorHandling;
            this._commandProcessor = commandProcessor;
        }

        protected override void OnExecute(Client client, ServiceContracts.BookLedgerTransactionsCommand clientCommand)
        {
            try
            {
                LedgerTransactionsBatch batch = null;
                client.Run(c => { batch = c.Service.GetLedgerTransactions(c.Session.SessionData.Id, clientCommand.BatchId, clientCommand.ScheduleId); });

                Type implementationType;
                var implementation = this.GetImplementation(clientCommand.SystemSettings, typeof(IBookTransactions<>), this._unityContainer, out implementationType);

                this.ExecuteDynamically<object>(implementation, implementationType, "BookTransactions", batch.Transactions, batch.Debtors);
            }
            catch (Exception ex)
            {
                this._errorHandling.Report(ex, "Failed to book ledger transactions of batch " + clientCommand.BatchId, clientCommand.ScheduleId);
            }

            ClientCommand nextCommand = null;
            client.Run(c => { nextCommand = c.Service.CommandFinished(c.Session.SessionData.Id, clientCommand.ScheduleId, clientCommand.CommandId); });
            this._commandProcessor.ProcessCommand(nextCommand);
        }
    }
}
