/*
 * Agresso settings are null-checked after the base constructor runs, and the invoice select
 * command returns null, so no query text is built here.
 */
using System;
using System.Data;

using Galsarix.Ics.Client.Files;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class AgressoImplementation : SqlImplementationBase<AgressoSettings>
    {
        public AgressoImplementation(AgressoSettings settings)
            : base(settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            return null;
        }
    }
}
