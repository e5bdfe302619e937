using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Unity.Resolution;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Range = Galsarix.Ics.ServiceContracts.Range;

namespace Galsarix.Ics.Client.Core
{
	public class FetchInvoiceRangeCommand : CommandBase<Galsarix.Ics.ServiceContracts.FetchInvoiceRangeCommand>
	{
		private readonly IUnityContainer _unityContainer;
		private readonly IErrorHandling _errorHandling;
		private readonly ICommandProcessor _commandProcessor;

		public FetchInvoiceRangeCommand(
			IUnityContainer unityContainer,
			IErrorHandling errorHandling,
			ICommandProcessor commandProcessor)
		{
			_unityContainer = unityContainer;
			_errorHandling = errorHandling;
			_commandProcessor = commandProcessor;
		}

		protected override void OnExecute(Client client, Galsarix.Ics.ServiceContracts.FetchInvoiceRangeCommand clientCommand)
		{
			try
			{
				ExecuteInner(clientCommand, client);
			}
			catch (Exception ex)
			{
				_errorHandling.Report(ex, "Failed to fetch invoices", clientCommand.ScheduleId);
			}
		}

		private void ExecuteInner(Galsarix.Ics.ServiceContracts.FetchInvoiceRangeCommand clientCommand, Client client)
		{
			var position = FetchingPosition.Initializing;

			try
			{
			    ClientCommand newCommand = null;

			    object importingPlugin = null;

                try
			    {
			        Type implementationType;

			        var ranges = clientCommand.Ranges;

			        importingPlugin = GetImplementation(
			            clientCommand.SystemSettings,
			            typeof (IInvoiceRangeFetcher<>),
			            _unityContainer,
			            out implementationType,
			            new List<ResolverOverride>
			                {
			                    new DependencyOverride<List<Range>>(ranges)
			                });

			        position = FetchingPosition.Reading;

			        if (clientCommand.UnpaidOnly && ranges.Count == 1 && ranges[0].GetFormattedFrom() == "1")
			        {
			            if (ranges[0].To == null)
			            {
			                ranges[0].From = null;
			            }
			        }

			        var extendable = importingPlugin as IExtendable;

			        if (extendable != null && extendable.Extenders != null)
			        {
			            foreach (var extender in extendable.Extenders.OfType<IFetchInvoiceRangesExtender>())
			            {
			                extender.OnInitialize(clientCommand, client, ranges);
			            }
			        }

			        var methodName = clientCommand.UnpaidOnly ? "FetchOpenInvoices" : "FetchInvoiceRanges";

			        var invoices = ExecuteDynamically<IEnumerable<IVoucher>>(importingPlugin, implementationType, methodName, ranges).Take(clientCommand.SystemSettings.MaximumRows ?? int.MaxValue).ToCollection();

			        if (extendable != null && extendable.Extenders != null)
			        {
			            foreach (var extender in extendable.Extenders.OfType<IFetchInvoiceRangesExtender>())
			            {
			                invoices = extender.OnInvoicesRead(invoices, clientCommand, client, ranges);
			            }
			        }

			        var wcfInvoices =
			            invoices.Select(
			                i => i.AsWcfVoucher(true, true)).ToArray();

			        position = FetchingPosition.Posting;

			        client.Run(
			        c =>
			        {
			            try
			            {
			                newCommand = c.Service.PostBatchResult(
			                    new PostBatchResult
			                        {
			                            BatchName = clientCommand.BatchName,
			                            CommandId = clientCommand.CommandId,
			                            Invoices = wcfInvoices,
			                            ScheduleId = clientCommand.ScheduleId,
			                            SelectionId = clientCommand.SelectionId,
			                            SessionId = c.Session.SessionData.Id
			                        });
			            }
			            catch (Exception ex)
			            {
			                throw new Exception("Failed to post " + wcfInvoices.Length + " vouchers", ex);
			            }
			        });

			        position = FetchingPosition.Posted;
			    }
                finally
			    {
                    var receiver = importingPlugin as IReceiveBatchFetchedNotification;

			        if (receiver != null)
			            receiver.OnBatchFetched(clientCommand, position);
			    }

			    _commandProcessor.ProcessCommand(newCommand);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to fetch invoices at position " + position, ex);
			}
		}
	}
}
