namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Collections.Generic;

    using Galsarix.Ics.FileFormats;

    using Unity;

    /// <summary>Fetches debtors through the connector's <see cref="IDebtorRangeFetcher{TSystemSettings}"/>.</summary>
    public class FetchDebtorRangeCommand : FetchRangeCommandBase<ServiceContracts.FetchDebtorRangeCommand>
    {
        public FetchDebtorRangeCommand(IUnityContainer unityContainer, IErrorHandling errorHandling, ICommandProcessor commandProcessor)
            : base(unityContainer, errorHandling, commandProcessor, typeof(IDebtorRangeFetcher<>), "debtors")
        {
        }

        protected override IEnumerable<IVoucher> Fetch(object fetcher, Type fetcherInterface, ServiceContracts.FetchDebtorRangeCommand clientCommand)
        {
            return this.ExecuteDynamically<IEnumerable<IVoucher>>(fetcher, fetcherInterface, "FetchDebtorRanges", clientCommand.Ranges, clientCommand.ModifiedSince);
        }
    }
}
