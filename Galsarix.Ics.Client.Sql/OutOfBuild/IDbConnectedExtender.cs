/*
 * Contract with a single method that takes a database connection and its transaction.
 */
using System.Data;

namespace Galsarix.Ics.Client.Sql
{
    public interface IDbConnectedExtender
    {
        void OnConnected(IDbConnection connection, IDbTransaction transaction);
    }
}
