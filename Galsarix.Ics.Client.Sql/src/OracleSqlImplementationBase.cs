/*
 * Supplies the database list query for Oracle sources: a configured query is used as given;
 * otherwise the user names in ALL_USERS are listed as database names, in sorted order.
 */
using System.Data;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public abstract class OracleSqlImplementationBase<TSystemSettings> : SqlImplementationBase<TSystemSettings> where TSystemSettings : SqlSettings
    {
        protected OracleSqlImplementationBase(TSystemSettings settings) : base(settings)
        {
        }

        protected override IDbCommand CreateSelectDatabasesCommand(IDbConnection connection, IDbTransaction transaction, string query)
        {
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            
            if (!string.IsNullOrEmpty(query))
                cmd.CommandText = query;
            else
                cmd.CommandText = "SELECT USERNAME AS Name FROM ALL_USERS ORDER BY USERNAME;";
            return cmd;
        }
    }
}
