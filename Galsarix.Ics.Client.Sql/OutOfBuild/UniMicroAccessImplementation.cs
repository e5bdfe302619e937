/*
 * Reads invoices from a single file database through OLE DB. When the connection string holds the
 * [DatabasePath] token, the newest matching database file is copied to a temp folder and the
 * connection points at that copy, not at the source file. Connection creation is serialized across
 * all instances by a static lock, because every copy of a file lands at the same temp path.
 * Invoices come from one table, and the KID is stripped of angle brackets after mapping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class UniMicroAccessImplementation : SqlImplementationBase<UniMicroAccessSettings>
    {
        /// <summary>
        /// This token in the configured connection string is replaced with the full path of the
        /// temp copy.
        /// </summary>
        private const string DATABASE_PATH_MACRO = "[DatabasePath]";
        /// <summary>
        /// The lock is static, so two instances cannot copy over the same temp file or open it at
        /// the same time.
        /// </summary>
        private static readonly object DbLock = new object();

        public UniMicroAccessImplementation(UniMicroAccessSettings settings)
            : base(settings)
        {
        }

        protected override IDbConnection CreateConnection()
        {
            lock (DbLock)
            {
                // The value stays empty until a file is selected, so the error message shows empty
                // when failure comes before selection. It shows the source path when the copy
                // fails, and the temp path when the open fails.
                var selectedDatabase = "";

                try
                {
                    var connectionString = Settings.ConnectionString;

                    if (!string.IsNullOrEmpty(connectionString) &&
                        connectionString.Contains(DATABASE_PATH_MACRO))
                    {
                        var databaseFolder = Path.GetDirectoryName(Settings.DatabasePath);
                        var databaseName = Path.GetFileName(Settings.DatabasePath);

                        if (!string.IsNullOrEmpty(databaseFolder) && !string.IsNullOrEmpty(databaseName))
                        {
                            // The file name part may be a search pattern. Matches are sorted by
                            // full path in descending order and the first is taken, so "Data*.mdb"
                            // with Data01.mdb and Data02.mdb picks Data02.mdb. With no match the
                            // result is null, and the copy then throws, which the catch below
                            // wraps.
                            selectedDatabase =
                                Directory.GetFiles(databaseFolder, databaseName).ToList().OrderByDescending(f => f).
                                    FirstOrDefault();
                            selectedDatabase = CopyFileToTempFolder(selectedDatabase);

                            connectionString = connectionString.Replace(DATABASE_PATH_MACRO, selectedDatabase);
                        }
                    }

                    // A missing connection string yields no connection rather than an exception.
                    if (string.IsNullOrEmpty(connectionString))
                        return null;

                    var connection = new OleDbConnection(connectionString);
                    // Opening and closing at once checks that the connection works, and the
                    // connection is returned closed.
                    connection.Open();
                    connection.Close();

                    return connection;
                }
                catch (Exception ex)
                {
                    throw new Exception(
                        "Creating connection to UniMicroAccess database failed, selected database: " + selectedDatabase, ex);
                }
            }
        }

        private static string CopyFileToTempFolder(string databasePath)
        {
            if (databasePath == null) throw new ArgumentNullException("databasePath");

            var fileName = Path.GetFileName(databasePath);

            if (fileName == null)
                throw new Exception("Failed to get file name from path " + databasePath);

            // All copies go to one fixed subfolder of the user's temp path under the source file
            // name. Overwriting is allowed, so each new connection replaces the previous copy.
            var tempFolder = Path.Combine(Path.GetTempPath(), "Galsarix ICS");
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);

            var destinationDatabase = Path.Combine(tempFolder, fileName);
            File.Copy(databasePath, destinationDatabase, true);

            return destinationDatabase;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction,
            bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            var sql = string.Format(@"SELECT 
[Fakturanr] AS [InvoiceNumber],
[Kundenr] AS [CustomerNumber],
[Kundenavn] AS [Name],
[Adresse] AS [Address1],
[Adresse2] AS [Address2],
[Postnr] AS [ZipCode],
[Poststed] AS [City],
[Landkode] AS [CountryCode],
[Fakturadato] AS [InvoiceDate],
[Forfallsdato] AS [DueDate],
[Deres_Ref] AS [Reference],
[Fritekst] AS [Text],
[KIDnr] AS [KID],
[Moms] AS [VatAmount],
[Nettosum] AS [NetAmount],
[Selgernr1] AS [SalesPerson],
[Totalsum] AS [Amount]
  FROM [FAKTURA] 
WHERE 1 = 1");

            // Range bounds are written as unquoted numbers against Fakturanr.
            if (range.From.HasValue)
                sql += string.Format(" AND [Fakturanr] >= {0}", range.From.Value);
            if (range.To.HasValue)
                sql += string.Format(" AND [Fakturanr] <= {0}", range.To.Value);

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += " and (" + Settings.SqlFilter + ") ";

            sql += " ORDER BY [Fakturanr]";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            return command;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            throw new NotImplementedException();
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);

            //The KID may be stored with the format "<123>" in the database,
            //so we need to remove the "<" and ">" part of the KID field.
            if (!string.IsNullOrEmpty(invoice.Kid))
            {
                // Trim removes every leading and trailing angle bracket, so "<<12>" becomes "12",
                // while brackets inside the value are kept.
                invoice.Kid = invoice.Kid.Trim('<', '>');
            }

            return invoice;
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // With no database query there is nothing to list, so null is returned without calling
            // the base class.
            if (string.IsNullOrEmpty(databaseQuery))
                return null;

            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
