/*
 * Reads invoices and invoice lines over OLE DB from the udhihode and udhiline tables. SQL text is
 * built by concatenation from settings and the invoice-number range. Row mapping adds fixed
 * currency, language and country values. When not limited to open items, fetched invoices are
 * passed through FileInvoiceReader to attach printed documents. Line text is taken from free text
 * when it is present. The ODBC implementation reuses the public command and mapping methods.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Linq;
    using Galsarix.Ics.Client.Files;
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;
    using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
    using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;

    public class Admin123OleDbImplementation : SqlImplementationBase<Admin123OleDbSettings>
    {
        public Admin123OleDbImplementation(Admin123OleDbSettings settings)
            : base(settings)
        {
        }

        protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            if (exportOpenOnly)
            {
                // The open-only path skips the printed-document lookup.
                return base.FetchInvoices(range, exportOpenOnly);
            }

            var invoices = base.FetchInvoices(range, false);
            // Each fetched invoice is matched to its printed document using the configured path
            // format.
            return FileInvoiceReader.GetPrintedDocuments(invoices, Settings.PrintedDocumentPathFormat);
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            return new OleDbConnection(Settings.ConnectionString);
        }

        /// <summary>
        /// Public so the ODBC implementation can share this mapping. The base maps the row first,
        /// and then currency, language and country are overwritten with fixed codes. Debtor.Address
        /// must already be set by the base mapping, or the assignment to CountryCode throws.
        /// </summary>
        public Invoice GetAdmin123Invoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            invoice.Currency = "NOK";
            invoice.LanguageCode = "NO";
            invoice.Debtor.Address.CountryCode = "NO";

            return invoice;
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            return GetAdmin123Invoice(reader, debtor, range, exportOpenOnly);
        }

        public IDbCommand CreateSelectInvoicesFromAdmin123Command(
            IDbConnection connection,
            IDbTransaction transaction,
            bool exportOpenOnly,
            Range range)
        {
            // A range is required even when unbounded, because its From and To are read below.
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            // Only the full invoice list can be selected; asking for open items only always throws
            // here.
            if (exportOpenOnly)
            {
                throw new NotSupportedException("exportOpenOnly not supported");
            }

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;

            string queryStart = "SELECT";
            // For example, MaximumRows of 500 makes the query start with "SELECT TOP 500".
            if (Settings.MaximumRows != null)
            {
                queryStart += " TOP " + Settings.MaximumRows;
            }

            // NetAmount is derived as gross minus VAT, so 1250 and 250 give 1000. The left join
            // keeps invoices that have no customer row, leaving Email and OrganisationNumber null.
            // The fixed "faknr > 0" condition also lets every later clause be appended with "and".
            string query = $@"{queryStart} 
      i.faknr AS InvoiceNumber, 
      i.knr AS CustomerNumber, 
      i.knavn AS Name, 
      i.fakadr1 AS Address1, 
      i.fakadr2 AS Address2, 
      i.fakpost AS ZipCode, 
      i.faksted AS City, 
      i.fakdato AS InvoiceDate, 
      i.forfall AS DueDate,
      i.fakbel AS Amount, 
      i.famoms AS VatAmount, 
      i.fakbel-i.famoms AS NetAmount,  
      i.selger AS SalesPerson, 
      i.dref AS Reference, 
 
      k.email AS Email, 
      k.cekstra2 AS OrganisationNumber 
 
  FROM udhihode i 
  LEFT OUTER JOIN udkunde k ON k.knr = i.knr 
  WHERE faknr > 0";

            // The filter is wrapped in parentheses so an OR inside it cannot widen the other
            // conditions.
            if (!Settings.SqlFilter.IsNullOrEmpty())
            {
                query += " and (" + Settings.SqlFilter + ")";
            }

            // Both bounds are inclusive and independent: From 100 and To 200 append "and i.faknr
            // >= 100 and i.faknr <= 200", and an absent bound adds nothing.
            if (range.From != null)
            {
                query += $" and i.faknr >= {range.From.Value}";
            }

            if (range.To != null)
            {
                query += $" and i.faknr <= {range.To.Value}";
            }

            if (Settings.StartDate != null)
            {
                // The date is written as datetime(year, month, day) from its parts, which avoids a
                // culture-dependent date literal and ignores the time of day.
                query += $" and i.fakdato >= datetime({Settings.StartDate.Value.Year}, {Settings.StartDate.Value.Month}, {Settings.StartDate.Value.Day})";
            }

            query += " ORDER BY i.faknr";

            command.CommandText = query;

            return command;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(
            IDbConnection connection,
            IDbTransaction transaction,
            bool exportOpenOnly,
            Range range)
        {
            return CreateSelectInvoicesFromAdmin123Command(connection, transaction, exportOpenOnly, range);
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
            if (databaseQuery.IsNullOrEmpty())
            {
                return null;
            }

            return base.FetchDatabases(connection, databaseQuery);
        }

        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var line = base.GetInvoiceLine(reader);
            // FreeText comes from the l.fritekst column selected below.
            string freeText = reader.ReadString("FreeText");

            // Free text replaces the item name only when it has non-whitespace content; otherwise
            // the base Text is kept.
            if (!freeText.IsNullOrWhiteSpace())
            {
                line.Text = freeText;
            }

            return line;
        }
        protected override IDbCommand CreateSelectInvoiceLinesCommand(
            IDbConnection connection,
            IDbTransaction transaction,
            Invoice[] invoices)
        {
            if (invoices == null)
            {
                throw new ArgumentNullException(nameof(invoices));
            }

            // Lines are joined to headers on otell, and the requested invoice numbers are inlined
            // into the IN list, so numbers 101 and 102 give "in (101,102)".
            string query = $@"select
                            i.faknr AS InvoiceNumber,
                            l.vnavn AS Text,
                            l.fritekst AS FreeText,  
                            l.enh AS UnitCode,
                            l.konto AS SalesAccount,
                            l.belp AS NetAmount,
                            l.mvabel AS VatAmount,
                            l.belp + l.mvabel AS Amount,
                            l.vnum AS ProductNumber,
                            l.levert AS Quantity,
                            l.rabatt AS DiscountPercentage,
                            l.spris AS NetUnitPrice
                        from udhiline l
                        inner join udhihode i ON l.otell = i.otell
                        where i.faknr in ({string.Join(",", invoices.Select(i => i.Number))})";

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = query;

            return command;
        }
    }
}
