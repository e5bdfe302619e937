/*
 * Reads invoices with their customer data from an ODBC source, using one SQL text that joins the
 * invoice and customer tables and then appends optional range and filter conditions. Overrides of
 * the base class supply the connection, a null transaction with a commit that does nothing, and
 * the invoice select command. Listing databases is skipped when no database query is configured.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    [Obsolete("Used by one creditor that is not active anymore")]
    public class CalmeTroImplementation : SqlImplementationBase<CalmeTroSettings>
    {
        public CalmeTroImplementation(CalmeTroSettings settings)
            : base(settings)
        {
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            return new OdbcConnection(Settings.ConnectionString);
        }

        /// <summary>
        /// Returns null, so each command built here gets a null Transaction and CommitTransaction
        /// has nothing to commit.
        /// </summary>
        public override IDbTransaction BeginTransaction(IDbConnection connection)
        {
            return null;
        }

        public override void CommitTransaction(IDbTransaction transaction)
        { }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // A range is required, and open-only export is rejected before any SQL text is built.
            if (range == null) throw new ArgumentNullException(nameof(range));
            if (exportOpenOnly) throw new NotSupportedException("'Open only' is not yet supported");

            var text = "SELECT \r\n" +
                "F.Fakturanr AS InvoiceNumber, \r\n" +
                "F.FakturaDato AS InvoiceDate, \r\n" +
                "F.ForfallsDato AS DueDate, \r\n" +
                "F.DRef AS Reference, \r\n" +
                "F.Eks + F.Avg AS NetAmount, \r\n" +
                "F.MVA AS VatAmount, \r\n" +
                "F.Total AS Amount,\r\n" +
                "K.Kundenr AS CustomerNumber, \r\n" +
                "K.Firma AS Name, \r\n" +
                "K.Adresse AS Address1, \r\n" +
                "K.Postnr AS ZipCode, \r\n" +
                "K.Poststed AS City, \r\n" +
                "K.Telefon AS Phone\r\n" +
                "FROM Faktura F, Kunder K\r\n" +
                "WHERE F.KundeID = K.IdKunde";
            // Each bound is appended only when it is set, and bounds are inclusive; for example,
            // From 100 with no To adds only " and F.Fakturanr >= 100".
            if (range.From != null)
                text += string.Format(" and F.Fakturanr >= {0}", range.From.Value);
            if (range.To != null)
                text += string.Format(" and F.Fakturanr <= {0}", range.To.Value);

            // The configured filter is wrapped in parentheses so that an OR inside it stays within
            // the preceding AND conditions.
            if (!String.IsNullOrEmpty(Settings.SqlFilter))
            {
                text += " and (" + Settings.SqlFilter + ") ";
            }
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = text;
            return command;
        }

        /// <summary>
        /// Fetch all attached databases.
        /// If <paramref name="databaseQuery"/>  is unspecified, return null.
        /// </summary>
        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // A null or empty query returns null instead of running the base lookup.
            if (String.IsNullOrEmpty(databaseQuery)) return null;
            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
