/*
 * Takes the original payments command with its connection, transaction and Range, and returns an
 * IDbCommand.
 */
using Galsarix.Ics.ServiceContracts;
using System.Data;

namespace Galsarix.Ics.Client.Sql
{
    public interface IFetchPaymentsCommandExtender
    {
        IDbCommand GetPaymentsCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, Range range);
    }
}
