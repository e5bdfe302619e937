/*
 * Declares a hook that receives a database connection and its transaction.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System.Data;

    public interface IDbConnectedExtender
    {
        void OnConnected(IDbConnection connection, IDbTransaction transaction);
    }
}
