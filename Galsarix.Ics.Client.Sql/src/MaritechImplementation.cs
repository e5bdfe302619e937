/*
 * Adapts the shared SQL implementation to Maritech settings, changing only how databases are
 * listed.
 */
using Galsarix.Ics.ServiceContracts;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Galsarix.Ics.Client.Sql
{
    public class MaritechImplementation : SqlImplementationBase<MaritechSettings>
    {
        public MaritechImplementation(MaritechSettings settings)
            : base(settings)
        {
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // A null or empty query returns null rather than an empty sequence, and the connection
            // is not used.
            if(string.IsNullOrEmpty(databaseQuery))
                return null;
            return base.FetchDatabases(connection, databaseQuery);
        }

    }
}
