/*
 * Uses the base SQL export unchanged except for database discovery. FetchDatabases returns null
 * when the database query is null or empty, and otherwise defers to the base implementation.
 */
using System.Collections.Generic;
using System.Data;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class MaritechImplementation : SqlImplementationBase<MaritechSettings>
    {
        public MaritechImplementation(MaritechSettings settings) : base(settings)
        {
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            if (string.IsNullOrEmpty(databaseQuery))
            {
                return null;
            }

            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
