/*
 * Contract, typed by a settings class, for booking ledger transactions together with a set of
 * debtors.
 */
namespace Galsarix.Ics.Client.Core
{
  using System.Collections.Generic;

  using Galsarix.Ics.Contracts;
  using Galsarix.Ics.FileFormats;
  using Galsarix.Ics.ServiceContracts;

  public interface IBookTransactions<TSystemSettings>
    where TSystemSettings : SystemSettings
  {
    void BookTransactions(IEnumerable<ILedgerTransaction> transactions, IEnumerable<IDebtor> debtors);
  }
}
