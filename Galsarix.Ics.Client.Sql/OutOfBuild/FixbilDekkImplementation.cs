/*
 * Reads invoices from a Fixbil Dekk database through OLE DB with one query joining Faktureringer
 * to Kunder, ordered by Utskrift nr. GetAddress builds each address by feeding the two customer
 * address columns through an address extractor. FetchDatabases skips database enumeration unless a
 * database query is configured.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Globalization;
    using Newtonsoft.Json;
    using ServiceContracts;

    /// <summary>
    /// Represents a Fixbil Dekk database importer
    /// </summary>
    public class FixbilDekkImplementation : SqlImplementationBase<FixbilDekkSettings>
    {
        /// <summary>
        /// Each importer creates its own extractor instance.
        /// </summary>
        private readonly FileFormats.AddressExtractor _addressExtractor = new FileFormats.AddressExtractor();

        public FixbilDekkImplementation(FixbilDekkSettings settings)
            : base(settings)
        { }

        protected override IDbConnection CreateConnection()
        {
            return new OleDbConnection(Settings.ConnectionString);
        }

        protected override Address GetAddress(IDataReader reader)
        {
            // The two lines are joined with a newline so the extractor sees them as separate
            // lines.
            return _addressExtractor.Extract(ReadString(reader, "AddressLine1") + Environment.NewLine + ReadString(reader, "AddressLine2")).AsWcfAddress();
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection,
            IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException("range");

            // The WHERE clause is always present; "1=1" is used when not exporting open items, so
            // the later clauses can all start with AND.
            var sql =
@"SELECT
Faktureringer.[Utskrift nr] AS [InvoiceNumber],
Kunder.[Firma Nr] AS [CustomerNumber],
Kunder.[Firmanavn] AS [Name],
Kunder.[Adresse] AS [AddressLine1],
Kunder.[Post adresse] AS [AddressLine2],
Kunder.[Telefon nummer] AS [Phone],
Kunder.[Mobil] AS [PrivatePhone],
Kunder.[Epost] AS [Email],
Faktureringer.[Salgspris] AS [Amount],
Faktureringer.[Fakt Dato] AS [InvoiceDate],
Faktureringer.[Forfall Dato] AS [DueDate],
Faktureringer.[Kommentar] AS [Text]
FROM Faktureringer 
INNER JOIN Kunder ON Faktureringer.Kunde = Kunder.[Firma Nr]
WHERE " + (exportOpenOnly ? "Faktureringer.Betalt = 0" : "1=1");

            // Range bounds are inclusive and apply to Utskrift nr.
            if (range.From.HasValue)
                sql += string.Format(" AND Faktureringer.[Utskrift nr] >= {0}", range.From.Value);
            if (range.To.HasValue)
                sql += string.Format(" AND Faktureringer.[Utskrift nr] <= {0}", range.To.Value);
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += " AND (" + Settings.SqlFilter + ")";
            // The start date is written as a #-delimited date literal in year/month/day order with
            // the invariant culture.
            if (Settings.StartDate.HasValue)
                sql += string.Format(" AND Faktureringer.[Fakt Dato] >= #{0}#", Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));

            sql += " ORDER BY Faktureringer.[Utskrift nr]";

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = sql;

            return command;
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            if (string.IsNullOrEmpty(databaseQuery))
            {
                // If DatabaseQuery is empty, then only run SQL against default database
                return null;
            }
            // With a query configured, the base class enumerates the databases as usual.
            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
