/*
 * Answers yes for every invoice batch, so invoice lines are always fetched.
 */
namespace Galsarix.Ics.Client.Sql
{
  using System.Collections.Generic;
  using ServiceContracts;

  public class AlwaysFetchInvoiceLinesExtender : IShouldInvoiceLinesBeFetchedExtender
  {
    public bool ShouldInvoiceLinesBeFetched(IReadOnlyCollection<Invoice> vouchers)
    {
      return true;
    }
  }
}
