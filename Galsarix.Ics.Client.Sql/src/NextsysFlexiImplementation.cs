/*
 * Reads invoices from a Firebird database, where each row of the invoice table FAKTURA is joined
 * to its customer in PASIENT, and builds on the shared SqlImplementationBase flow.
 * CreateSelectInvoicesCommand builds the query, and its column aliases are the names the base
 * reader maps into invoices. GetInvoice receives a reader on one row and lets the base build the
 * invoice. When the invoice's own address text has several lines, it replaces the debtor name and
 * address with values parsed from that text. FetchDatabases skips the base lookup when no database
 * query is configured.
 */
using System;
using System.Linq;
using System.Data;
using System.Globalization;
using System.Collections.Generic;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using System.Data.SqlClient;

namespace Galsarix.Ics.Client.Sql
{
    public class NextsysFlexiImplementation : SqlImplementationBase<NextsysFlexiSettings>
    {
        /// <summary>
        /// Parses the address part of the invoice's address text; it is set once by the constructor
        /// and used by every GetInvoice call.
        /// </summary>
        private readonly AddressExtractor _addressExtractor;

        public NextsysFlexiImplementation(NextsysFlexiSettings settings, AddressExtractor addressExtractor) : base(settings)
        {
            _addressExtractor = addressExtractor;
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            // Address is the alias of i.TIL, the address block stored on the invoice, which is
            // separate from the customer columns aliased Address1, ZipCode and City.
            var address = reader.ReadString("Address");

            if (!string.IsNullOrEmpty(address))
            {
                // Lines are split only on Environment.NewLine and empty lines are dropped, so a
                // blank line between name and street adds no entry.
                var lines = address
                    .Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
                // A single line gives no separate address to parse, so the name and address the
                // base built from the customer columns are kept.
                if (lines.Length > 1)
                {
                    // The first line becomes the debtor name; the remaining lines are joined again
                    // and passed to Extract with false as given.
                    invoice.Debtor.Name = lines.First();
                    invoice.Debtor.Address = _addressExtractor
                        .Extract(string.Join(Environment.NewLine, lines.Skip(1)), false)
                        .AsWcfAddress();
                }
            }
            return invoice;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");


            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            // Remainder is selected only for open-only exports. Name is built with Firebird's ||
            // concatenation and trimmed, so a missing first or last name leaves no leading or
            // trailing space.
            var sql = "SELECT " +
                      "i.GIRONR InvoiceNumber, " +
                      "i.PID CustomerNumber, " +
                      "i.DATO InvoiceDate, " +
                      "i.BELOP Amount, " +
                      (exportOpenOnly ? "i.RESTBELOP Remainder, " : null) +
                      "CASE WHEN i.KONTANTGIRO = 'T' THEN 1 ELSE 0 END AS CashInvoice, " +
                      "i.FORFALLSDATO DueDate, " +
                      "i.TIL Address, " +
                      "TRIM(COALESCE(c.FORNAVN,'') || ' ' || COALESCE(c.ETTERNAVN,'')) AS Name, " +
                      "c.ADRESSE Address1, " +
                      "c.POSTNR ZipCode, " +
                      "c.KOMMUNE City, " +
                      "c.EPOST Email, " +
                      "c.TLF PrivatePhone, " +
                      "c.TLFARB Phone, " +
                      "c.MOBTLF CellPhone " +
                      "FROM FAKTURA i " +
                      "INNER JOIN PASIENT c ON c.PID = i.PID " +
                      "WHERE (i.ANNULERT IS NULL OR i.ANNULERT <> 'T') AND (i.TAP IS NULL OR i.TAP <> 'T') AND i.GIRONR IS NOT NULL ";

            // SqlFilter is inserted as written, wrapped in parentheses, so an OR inside it cannot
            // loosen the fixed conditions before it.
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += String.Format(" AND ({0}) ", Settings.SqlFilter);

            // Both bounds are inclusive: From 100 and To 200 select GIRONR 100 through 200.
            if (range.From.HasValue)
                sql += " AND i.GIRONR >= " + range.From.Value;

            if (range.To.HasValue)
                sql += " AND i.GIRONR <= " + range.To.Value;

            // Open-only exports keep invoices with any nonzero remaining amount, negative ones
            // included.
            if (exportOpenOnly)
                sql += " AND i.RESTBELOP <> 0";

            if (Settings.ClinicId.HasValue)
                sql += " AND i.KLINIKKID = " + Settings.ClinicId.Value;

            if (Settings.UserId.HasValue)
                sql += " AND i.UID = " + Settings.UserId.Value;

            // The invariant culture keeps the slash separators and digit order independent of the
            // machine's locale.
            if (Settings.StartDate.HasValue)
                sql += String.Format(" AND i.DATO >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));

            sql += " ORDER BY i.GIRONR";

            cmd.CommandText = sql;
            return cmd;
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            return new FirebirdSql.Data.FirebirdClient.FbConnection(Settings.ConnectionString);
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // Without a configured query, callers get null instead of the base's database list.
            if (string.IsNullOrEmpty(databaseQuery))
                return null;

            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
