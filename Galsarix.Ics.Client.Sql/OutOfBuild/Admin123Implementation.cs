/*
 * Provides two invoice sources over the same Admin123 schema: an ODBC class and an OLE DB class
 * that holds the query and mapping rules. The ODBC class builds a private OLE DB instance from a
 * copy of its own settings. It forwards invoice mapping and select-command creation to that
 * instance, but opens its own connections through ODBC. The OLE DB class stamps fixed Norwegian
 * codes on each invoice, builds one SQL string from settings and the invoice-number range, and
 * attaches printed documents on full export.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Create a small implementation class that delegates to your new XXXOleDbImplementation class.
    /// 
    /// A complete OLE DB implementation can then be created by copying any of the 32-bit 
    /// ODBC implementations and replacing OdbcConnection with OleDbConnection and possibly transforming 
    /// the SQL statements to TSQL, PL, etc.
    /// </summary>
    [Obsolete("Use OLE DB")]
    public class Admin123Implementation : SqlImplementationBase<Admin123Settings>
    {
        /// <summary>
        /// Does the real query and mapping work; the forwarded calls hand it the caller's
        /// connection, transaction and reader.
        /// </summary>
        private readonly Admin123OleDbImplementation _oledb;


        public Admin123Implementation(Admin123Settings settings)
            : base(settings)
        {
            // Settings are copied field by field, so any setting not listed here keeps its default
            // in the delegate.
            _oledb = new Admin123OleDbImplementation(new Admin123OleDbSettings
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
                                                             StartDate = settings.StartDate
                                                         });
        }

        /// <summary>
        /// ODBC implementation
        /// </summary>
        /// <returns></returns>
        protected override IDbConnection CreateConnection()

        {
            // The SQL text generated by the OLE DB delegate runs through this ODBC connection.
            return new System.Data.Odbc.OdbcConnection(Settings.ConnectionString);
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            // Mapping goes through the delegate, so invoices from both classes get the same fixed
            // codes.
            return _oledb.GetAdmin123Invoice(reader, debtor, range);
        }


        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            return _oledb.CreateSelectInvoicesFromAdmin123Command(connection, transaction, exportOpenOnly, range);
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // A null or empty database query returns null instead of reaching the base lookup.
            if (string.IsNullOrEmpty(databaseQuery)) return null;
            return base.FetchDatabases(connection, databaseQuery);
        }
    }

    /// <summary>
    /// Used directly with OLE DB connections and, through its public methods, by
    /// Admin123Implementation.
    /// </summary>
    public class Admin123OleDbImplementation : SqlImplementationBase<Admin123OleDbSettings>
    {
        public Admin123OleDbImplementation(Admin123OleDbSettings settings) : base(settings)
        {
        }

        /// <summary>
        /// When exporting all invoices, the printed documents are attached to them.
        /// </summary>
        /// <param name="range">range of invoices to be exported</param>
        /// <param name="exportOpenOnly">true if exporting open entries only</param>
        /// <returns>The invoices, with printed documents attached when exporting all invoices</returns>
        protected override IEnumerable<FileFormats.IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            // On full export the base result is wrapped so FileInvoiceReader can add documents
            // located through PrintedDocumentPathFormat.
            return exportOpenOnly
                       ? base.FetchInvoices(range, true)
                       : FileInvoiceReader.GetPrintedDocuments(base.FetchInvoices(range, false),
                                                               Settings.PrintedDocumentPathFormat);
        }

        protected override IDbConnection CreateConnection()
        {
            return new System.Data.OleDb.OleDbConnection(Settings.ConnectionString);
        }

        /// <summary>
        /// Runs the base mapping, then overwrites currency, language and debtor country with fixed
        /// values whatever the row holds; public so the ODBC wrapper can call it.
        /// </summary>
        public Invoice GetAdmin123Invoice(IDataReader reader, Debtor debtor, Range range)
        {
            Invoice invoice = base.GetInvoice(reader, debtor, range);
            invoice.Currency = "NOK";
            invoice.LanguageCode = "NO";
            invoice.Debtor.Address.CountryCode = "NO";
            return invoice;
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            return GetAdmin123Invoice(reader, debtor, range);
        }

        public IDbCommand CreateSelectInvoicesFromAdmin123Command(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // A range object is required even when unbounded, and open-only export throws here.
            if (range == null) throw new ArgumentNullException("range");
            if (exportOpenOnly) throw new NotSupportedException("exportOpenOnly not supported");

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            // Parts are appended in fixed order: SELECT, optional TOP, columns, WHERE clauses,
            // ORDER BY; MaximumRows 50 gives "SELECT TOP 50 i.faknr ...".
            var queryFormat = "SELECT";
            if (Settings.MaximumRows.HasValue)
                queryFormat += " TOP " + Settings.MaximumRows.Value;

            // NetAmount is derived in SQL as Amount minus VatAmount. The left join keeps invoices
            // with no customer row, leaving Email and OrganisationNumber null. faknr > 0 lets each
            // later clause start with "and".
            queryFormat += " i.faknr AS InvoiceNumber, i.knr AS CustomerNumber, i.knavn AS Name, i.fakadr1 AS Address1, i.fakadr2 AS Address2, i.fakpost AS ZipCode, i.faksted AS City, i.fakdato AS InvoiceDate, i.forfall AS DueDate, i.fakbel AS Amount, i.famoms AS VatAmount, i.fakbel-i.famoms AS NetAmount, i.selger AS SalesPerson, i.dref AS Reference,  k.email AS Email,  k.cekstra2 AS OrganisationNumber  FROM udhihode i  LEFT OUTER JOIN udkunde k ON k.knr = i.knr  WHERE faknr > 0";
            // SqlFilter is raw SQL wrapped in parentheses, so its own OR terms cannot widen the
            // other conditions.
            if (!string.IsNullOrEmpty(Settings.SqlFilter))

                queryFormat += " and (" + Settings.SqlFilter + ")";
            // Bounds are inclusive: From 100 and To 200 add " and i.faknr >= 100 and i.faknr <=
            // 200".
            if (range.From.HasValue)
                queryFormat += string.Format(" and i.faknr >= {0}", range.From.Value);
            if (range.To.HasValue)
                queryFormat += string.Format(" and i.faknr <= {0}", range.To.Value);
            // StartDate is passed as separate year, month and day numbers to datetime(y, m, d), so
            // no date-string format is involved.
            if (Settings.StartDate.HasValue)
                queryFormat += string.Format(" and i.fakdato >= datetime({0}, {1}, {2})", Settings.StartDate.Value.Year, Settings.StartDate.Value.Month, Settings.StartDate.Value.Day);
            queryFormat += " ORDER BY i.faknr";

            command.CommandText = queryFormat;
            return command;
        }
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            return CreateSelectInvoicesFromAdmin123Command(connection, transaction, exportOpenOnly, range);
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            if (string.IsNullOrEmpty(databaseQuery)) return null;
            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
