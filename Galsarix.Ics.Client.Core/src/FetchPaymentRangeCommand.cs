namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Collections.Generic;

    using Galsarix.Ics.FileFormats;

    using Unity;

    /// <summary>Fetches payments through the connector's <see cref="IPaymentRangeFetcher{TSystemSettings}"/>.</summary>
    public class FetchPaymentRangeCommand : FetchRangeCommandBase<ServiceContracts.FetchPaymentRangeCommand>
    {
        public FetchPaymentRangeCommand(IUnityContainer unityContainer, IErrorHandling errorHandling, ICommandProcessor commandProcessor)
            : base(unityContainer, errorHandling, commandProcessor, typeof(IPaymentRangeFetcher<>), "payments")
        {
        }

        protected override IEnumerable<IVoucher> Fetch(object fetcher, Type fetcherInterface, ServiceContracts.FetchPaymentRangeCommand clientCommand)
        {
            return this.ExecuteDynamically<IEnumerable<IVoucher>>(fetcher, fetcherInterface, "FetchPaymentRanges", clientCommand.Ranges);
        }
    }
}
