/*
 * Contract for producing SQL text for invoices, invoice lines, transactions, payments and KID
 * configuration, each for a named database. Configure takes a connection and transaction, and the
 * KID method returns several query strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public interface IDynamicsNavSqlQueryBuilder
    {
        void Configure(IDbConnection connection, IDbTransaction transaction);
        string BuildInvoiceSql(bool exportOpenOnly, Range range, string databaseName, bool getCreditNotes);
        string BuildInvoiceLineSql(string databaseName, Invoice[] invoices, bool getCreditNotes);
        string BuildTransactionsSql(bool exportOpenOnly, Range range, string databaseName);
        string BuildPaymentsSql(Range range, string databaseName);
        IEnumerable<string> BuildKidConfigurationSqlQueries(string databaseName);
    }
}
