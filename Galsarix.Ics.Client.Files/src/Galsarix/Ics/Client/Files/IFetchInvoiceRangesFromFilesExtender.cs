/*
 * Contract for a step that receives vouchers together with a list of ranges and returns the
 * vouchers, possibly replaced or changed.
 */
using System.Collections.Generic;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Files
{
    public interface IFetchInvoiceRangesFromFilesExtender
    {
        IEnumerable<IVoucher> FetchInvoiceRanges(IEnumerable<IVoucher> vouchers, List<Range> ranges);
    }
}
