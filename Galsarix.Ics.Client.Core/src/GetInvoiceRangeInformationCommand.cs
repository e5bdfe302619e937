/*
 * Answers a server request for invoice range information: a fetcher matching the command's system
 * settings is resolved, asked for its invoices, and those are condensed into ranges that are
 * posted back through the client's service. Whatever command the service returns is then handed to
 * the command processor. A position value records how far the work got; it is passed to the
 * fetcher's batch notification when the fetcher supports one, and it appears in the message of any
 * exception that escapes.
 */
namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;

    using Unity;
    using Unity.Resolution;

    /// <summary>Client command </summary>
    public class GetInvoiceRangeInformationCommand : CommandBase<ServiceContracts.GetInvoiceRangeInformationCommand>
    {
        private readonly IUnityContainer _unityContainer;
        private readonly ICommandProcessor _commandProcessor;

        public GetInvoiceRangeInformationCommand(IUnityContainer unityContainer, ICommandProcessor commandProcessor)
        {
            this._unityContainer = unityContainer;
            this._commandProcessor = commandProcessor;
        }

        /// <summary>Runs the command</summary>
        /// <param name="client">The client to handle the command for.</param>
        /// <param name="clientCommand">The client command.</param>
        protected override void OnExecute(Client client, ServiceContracts.GetInvoiceRangeInformationCommand clientCommand)
        {
            var position = FetchingPosition.Initializing;
            try
            {
                object fetcher = null;
                try
                {
                    // With no ranges in the command, a list holding one default Range is used; the
                    // same list is both a constructor override for the fetcher and the argument
                    // passed to FetchInvoiceRanges.
                    var initialRange = clientCommand.Ranges ?? new List<Range> { new Range() };
                    Type implementationInterface;
                    fetcher = ImplementationResolver.GetImplementation(
                            clientCommand.SystemSettings,
                            typeof(IInvoiceRangeFetcher<>),
                            this._unityContainer,
                            out implementationInterface,
                            new DependencyOverride<List<Range>>(initialRange));
                    position = FetchingPosition.Reading;

                    Range[] existingRanges = null;
                    string exception = null;
                    try
                    {
                        // The method is invoked by name through the interface type built at run
                        // time by MakeGenericType, because the fetcher's generic argument is only
                        // known from the runtime settings type.
                        var invoices = ExecuteDynamically<IEnumerable<IVoucher>>(fetcher, implementationInterface, "FetchInvoiceRanges", initialRange).ToList();
                        existingRanges = invoices
                            .GetRanges(
                                clientCommand.Compact == false, // Give the most up-to-date information unless Compact is true
                                clientCommand.Compact ? 20 : default(int?))
                            .AsRanges()
                            .ToArray();
                    }
                    catch (Exception e)
                    {
                        // A failed fetch is not rethrown: its text goes to the server in the
                        // result's Exception field, with Ranges left null, and the result is still
                        // posted.
                        exception = e.ToString();
                    }

                    // Read is set whether or not the fetch succeeded, so a failure while posting
                    // or processing the result is reported at this position.
                    position = FetchingPosition.Read;
                    ClientCommand command = null;
                    client.Run(
                        c =>
                        {
                            command = c.Service.PostInvoiceRangesResult(new InvoiceRangeInformationResult
                            {
                                CommandId = clientCommand.CommandId,
                                Ranges = existingRanges,
                                NumberSeriesInformationSetId = clientCommand.NumberSeriesInformationSetId,
                                SourceId = clientCommand.SourceId,
                                SessionId = c.Session.SessionData.Id,
                                Compact = clientCommand.Compact,
                                Exception = exception
                            });
                        });
                    this._commandProcessor.ProcessCommand(command);
                }
                finally
                {
                    {
                        // Runs even when resolution failed; fetcher is then null, so the as-cast
                        // yields null and the notification is skipped.
                        var notification = fetcher as IReceiveBatchFetchedNotification;
                        notification?.OnBatchFetched(clientCommand, position);
                    }
                }
            }
            catch (Exception exception)
            {
                // Also wraps an exception thrown by the notification in the finally block, which
                // replaces any exception from the try block.
                throw new Exception("Failed to get invoice range information at position " + position, exception);
            }
        }
    }
}
