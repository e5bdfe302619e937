/*
 * Reads invoices through SqlImplementationBase and changes only the connection, which is a
 * Pervasive PSQL connection opened from the configured connection string.
 */
using System.Data;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Pervasive.Data.SqlClient;

namespace Galsarix.Ics.Client.Sql
{
    public class VismaScenarioImplementation : SqlImplementationBase<VismaScenarioSettings>
    {
        public VismaScenarioImplementation(VismaScenarioSettings settings) : base(settings) { }

        protected override IDbConnection CreateConnection()
        {
            return new PsqlConnection(Settings.ConnectionString);
        }
    }
}
