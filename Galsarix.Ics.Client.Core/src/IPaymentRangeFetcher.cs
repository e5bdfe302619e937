/*
 * Contract, typed by a settings class, for reading payment vouchers within the given ranges.
 */
namespace Galsarix.Ics.Client.Core
{
using System;
using System.Collections.Generic;

using Galsarix.Ics.FileFormats;

using Galsarix.Ics.ServiceContracts;

  public interface IPaymentRangeFetcher<TSystemSettings>
      where TSystemSettings : SystemSettings
  {
    IEnumerable<IVoucher> FetchPaymentRanges(List<Range> ranges);
  }
}
