/*
 * Reads invoices over OleDb from KundFaktReg left-joined to KundReg, as an extension of
 * SqlImplementationBase. The query maps Namn2 to Address1 and Adress to Address2. GetInvoice then
 * moves Address2 up when Address1 is empty. The database list is fetched only when a query is
 * configured.
 */
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace Galsarix.Ics.Client.Sql
{
    public class WinHyraImplementation : SqlImplementationBase<WinHyraSettings>
    {
        public WinHyraImplementation(WinHyraSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Opens an OleDb connection with the configured connection string.
        /// </summary>
        public override IDbConnection CreateDatabaseConnection()
        {
            return new OleDbConnection(Settings.ConnectionString);
        }

        /// <summary>
        /// Customers without a second name line get their street address as Address1, and Address2
        /// is cleared so the address is not duplicated.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            if (string.IsNullOrEmpty(invoice.Debtor.Address.Address1))
            {
                invoice.Debtor.Address.Address1 = invoice.Debtor.Address.Address2;
                invoice.Debtor.Address.Address2 = null;
            }

            return invoice;
        }

        /// <summary>
        /// The LEFT OUTER JOIN keeps invoices that have no matching customer row, and their name
        /// and address columns come back null. Range bounds on Faktnr are inclusive. This query
        /// does not apply StartDate, MaximumRows or exportOpenOnly.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            var commandText = @"SELECT 
f.[Faktnr] AS [InvoiceNumber],
f.[KNr] AS [CustomerNumber],
f.[Dat_Fakt] AS [InvoiceDate],
f.[Dat_FF] AS [DueDate],
f.[Fakt_Bel] AS Amount, 
f.[Nto_Bel] AS NetAmount, 
f.[OCR] AS [KID],
k.[Namn1] AS Name, 
k.[Namn2] AS Address1, 
k.[Adress] AS Address2, 
k.[Tele_1] AS Phone, 
k.[Email] AS Email, 
k.[Orgnr] AS OrganisationNumber,
k.[PNr] AS ZipCode, 
k.[Ort] AS City
  FROM [KundFaktReg] AS f
  LEFT OUTER JOIN [KundReg] AS k ON k.KNr = f.KNr
WHERE 1 = 1";

            if (range.From.HasValue)
                commandText += string.Format(" AND f.[Faktnr] >= {0}", range.From.Value);
            if (range.To.HasValue)
                commandText += string.Format(" AND f.[Faktnr] <= {0}", range.To.Value);
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                commandText += " and (" + Settings.SqlFilter + ") ";

            // Results come back sorted by invoice number.
            commandText += " ORDER BY f.[Faktnr]";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = commandText;

            return command;
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // Returns null rather than calling the base class when no database query is
            // configured.
            if (string.IsNullOrEmpty(databaseQuery))
                return null;
            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
