/*
 * Extension hooks for handling a FetchInvoiceRangeCommand; both receive the client and a mutable
 * range list, and OnInvoicesRead returns the voucher collection to continue with.
 */
namespace Galsarix.Ics.Client.Core
{
using System;
using System.Collections.Generic;

using Galsarix.Ics.FileFormats;

using Galsarix.Ics.ServiceContracts;

  public interface IFetchInvoiceRangesExtender
  {
    void OnInitialize(ServiceContracts.FetchInvoiceRangeCommand clientCommand, Client client, List<Range> ranges);
    ICollection<IVoucher> OnInvoicesRead(ICollection<IVoucher> vouchers, ServiceContracts.FetchInvoiceRangeCommand clientCommand, Client client, List<Range> ranges);
  }
}
