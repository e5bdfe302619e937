/*
 * Hook taking the original ledger-transaction fetch command with its connection, transaction and
 * invoice batch, and returning an IDbCommand.
 */
using Galsarix.Ics.ServiceContracts;
using System.Collections.Generic;
using System.Data;

namespace Galsarix.Ics.Client.Sql
{
    public interface IFetchLedgerTransactionsCommandExtender
    {
        IDbCommand GetFetchLedgerTransactionsCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, IEnumerable<Invoice> bulk);
    }
}
