/*
 * Contract, typed by a settings class, for reading invoice vouchers within given ranges, either
 * all of them or only open ones.
 */
namespace Galsarix.Ics.Client.Core
{
using System;
using System.Collections.Generic;

using Galsarix.Ics.FileFormats;

using Galsarix.Ics.ServiceContracts;

  public interface IInvoiceRangeFetcher<TSystemSettings>
      where TSystemSettings : SystemSettings
  {
    IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges);
    IEnumerable<IVoucher> FetchOpenInvoices(List<Range> ranges);
  }
}
