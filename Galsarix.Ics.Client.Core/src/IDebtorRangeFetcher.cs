namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Collections.Generic;

    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.ServiceContracts;

    public interface IDebtorRangeFetcher<TSystemSettings>
        where TSystemSettings : SystemSettings
    {
        IEnumerable<IVoucher> FetchDebtorRanges(List<Range> ranges, DateTime? modifiedSince);
    }
}
