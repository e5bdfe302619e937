/*
 * Builds the invoice-selection command by copying its own settings into a VismaGlobalSettings with
 * UseTransactions forced on, then hands it to VismaGlobalImplementation's transactions-based
 * command builder. Only command creation is overridden; everything else is inherited from
 * SqlImplementationBase.
 */
using System;
using System.Data;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    [Obsolete("Use VismaGlobalTransactions with UseTransactions==true instead")]
    public class VismaGlobalTransactionsImplementation : SqlImplementationBase<VismaGlobalTransactionsSettings>
    {
        public VismaGlobalTransactionsImplementation(VismaGlobalTransactionsSettings settings)
            : base(settings) { }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // Only the fields listed here are copied, and every other VismaGlobalSettings property
            // keeps its default, so a new setting on VismaGlobalTransactionsSettings has no effect
            // until it is added to this initializer.
            var visma = new VismaGlobalSettings
            {
                ObjectOwner = Settings.ObjectOwner,
                MaximumRows = Settings.MaximumRows,
                SqlFilter = Settings.SqlFilter,
                CashInvoiceCriteria = Settings.CashInvoiceCriteria,
                CommandTimeout = Settings.CommandTimeout,
                ConnectionString = Settings.ConnectionString,
                Extenders = Settings.Extenders,
                NoDebtorMonitoringCriteria = Settings.NoDebtorMonitoringCriteria,
                NoInvoiceMonitoringCriteria = Settings.NoInvoiceMonitoringCriteria,
                StartDate = Settings.StartDate,
                UseTransactions = true
            };

            return VismaGlobalImplementation.CreateSelectInvoicesFromTransactionsCommand(connection, transaction, exportOpenOnly, range, visma);
        }
    }
}
