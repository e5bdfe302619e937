namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using Galsarix.Ics.ServiceContracts;

    /// <summary>
    /// Builds the SQL for Dynamics NAV. Configure is called before the Build methods; its
    /// transaction may be null.
    /// </summary>
    public interface IDynamicsNavSqlQueryBuilder
    {
        void Configure(IDbConnection connection, [MaybeNull] IDbTransaction transaction);

        /// <summary>
        /// exportOpenOnly keeps the documents with open ledger entries, with their Remainder;
        /// getCreditNotes selects credit notes instead of invoices.
        /// </summary>
        string BuildInvoiceSql(bool exportOpenOnly, Range range, [NotNull] string databaseName, bool getCreditNotes);

        /// <summary>
        /// invoiceNumbers limits the lines to the invoices in the current batch.
        /// </summary>
        string BuildInvoiceLineSql([NotNull] string databaseName, [NotNull] IEnumerable<string> invoiceNumbers, bool getCreditNotes);

        string BuildTransactionsSql(bool exportOpenOnly, Range range, string databaseName);

        string BuildPaymentsSql(Range range, string databaseName);

        IEnumerable<string> BuildKidConfigurationSqlQueries(string databaseName);
    }
}
