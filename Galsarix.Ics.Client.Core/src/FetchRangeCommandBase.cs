namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.ServiceContracts;

    using Unity;
    using Unity.Resolution;

    using Range = Galsarix.Ics.ServiceContracts.Range;

    /// <summary>
    /// Fetches the vouchers of a <see cref="FetchCommand"/> from the connector and posts them as a batch result, the
    /// way <see cref="FetchInvoiceRangeCommand"/> does for invoices.
    /// </summary>
    public abstract class FetchRangeCommandBase<T> : CommandBase<T>
        where T : FetchCommand
    {
        private readonly IUnityContainer _unityContainer;
        private readonly IErrorHandling _errorHandling;
        private readonly ICommandProcessor _commandProcessor;
        private readonly Type _fetcherType;
        private readonly string _fetched;

        protected FetchRangeCommandBase(IUnityContainer unityContainer, IErrorHandling errorHandling, ICommandProcessor commandProcessor, Type fetcherType, string fetched)
        {
            this._unityContainer = unityContainer;
            this._errorHandling = errorHandling;
            this._commandProcessor = commandProcessor;
            this._fetcherType = fetcherType;
            this._fetched = fetched;
        }

        /// <summary>Calls the fetch method of the connector's closed fetcher interface.</summary>
        protected abstract IEnumerable<IVoucher> Fetch(object fetcher, Type fetcherInterface, T clientCommand);

        protected override void OnExecute(Client client, T clientCommand)
        {
            var position = FetchingPosition.Initializing;
            try
            {
                ClientCommand newCommand = null;
                object fetcher = null;
                try
                {
                    Type fetcherInterface;
                    fetcher = this.GetImplementation(
                        clientCommand.SystemSettings,
                        this._fetcherType,
                        this._unityContainer,
                        out fetcherInterface,
                        new List<ResolverOverride> { new DependencyOverride<List<Range>>(clientCommand.Ranges) });

                    position = FetchingPosition.Reading;

                    var vouchers = this.Fetch(fetcher, fetcherInterface, clientCommand)
                        .Take(clientCommand.SystemSettings.MaximumRows ?? int.MaxValue)
                        .Select(v => v.AsWcfVoucher(true, true))
                        .ToArray();

                    position = FetchingPosition.Posting;

                    // Payments and debtors travel as Invoice objects; PostBatchResult carries no other list.
                    client.Run(
                        c =>
                        {
                            newCommand = c.Service.PostBatchResult(
                                new PostBatchResult
                                {
                                    BatchName = clientCommand.BatchName,
                                    CommandId = clientCommand.CommandId,
                                    Invoices = vouchers,
                                    ScheduleId = clientCommand.ScheduleId,
                                    SelectionId = clientCommand.SelectionId,
                                    SessionId = c.Session.SessionData.Id
                                });
                        });

                    position = FetchingPosition.Posted;
                }
                finally
                {
                    var receiver = fetcher as IReceiveBatchFetchedNotification;
                    receiver?.OnBatchFetched(clientCommand, position);
                }

                this._commandProcessor.ProcessCommand(newCommand);
            }
            catch (Exception ex)
            {
                this._errorHandling.Report(new Exception("Failed to fetch " + this._fetched + " at position " + position, ex), "Failed to fetch " + this._fetched, clientCommand.ScheduleId);
            }
        }
    }
}
