/*
 * Reads invoices over ODBC while reusing the OLE DB implementation's SQL text and row mapping. The
 * constructor copies this instance's settings into an inner OLE DB implementation. The invoice
 * command and invoice mapping overrides then hand their work to that inner instance, while
 * connections are still opened here with ODBC.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Odbc;
    using Galsarix.Ics.ServiceContracts;

    [Obsolete("Use OLE DB")]
    public class Admin123Implementation : SqlImplementationBase<Admin123Settings>
    {
        private readonly Admin123OleDbImplementation _oledb;

        public Admin123Implementation(Admin123Settings settings)
            : base(settings)
        {
            // Only the properties listed here are copied; any other setting of the inner instance
            // keeps the default of a new Admin123OleDbSettings.
            _oledb = new Admin123OleDbImplementation(new Admin123OleDbSettings()
            {
                CashInvoiceCriteria = settings.CashInvoiceCriteria,
                CommandTimeout = settings.CommandTimeout,
                ConnectionString = settings.ConnectionString,
                Extenders = settings.Extenders,
                MaximumRows = settings.MaximumRows,
                NoDebtorMonitoringCriteria = settings.NoDebtorMonitoringCriteria,
                NoInvoiceMonitoringCriteria = settings.NoInvoiceMonitoringCriteria,
                ObjectOwner = settings.ObjectOwner,
                SqlFilter = settings.SqlFilter,
                StartDate = settings.StartDate,
            });
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            return new OdbcConnection(Settings.ConnectionString);
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            // The currency, language and country defaults are set by the inner instance's mapping,
            // so ODBC and OLE DB invoices come out the same.
            return _oledb.GetAdmin123Invoice(reader, debtor, range, exportOpenOnly);
        }

        protected override IDbCommand CreateSelectInvoicesCommand(
            IDbConnection connection,
            IDbTransaction transaction,
            bool exportOpenOnly,
            Range range)
        {
            return _oledb.CreateSelectInvoicesFromAdmin123Command(connection, transaction, exportOpenOnly, range);
        }

        protected override IDbCommand CreateSelectPaymentsCommand(
            IDbConnection connection,
            IDbTransaction transaction,
            Range range)
        {
            throw new NotImplementedException();
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // A null or empty query returns null rather than an empty sequence, so callers have to
            // cope with a null result.
            if (string.IsNullOrEmpty(databaseQuery))
            {
                return null;
            }

            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
