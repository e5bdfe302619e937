/*
 * Supplies the database-specific parts of invoice export to a SQL base implementation: the query
 * that selects invoices and the parsing of each result row. CreateSelectInvoicesCommand selects
 * invoice header rows from Faktura joined to Kunde on customer number, narrowed by settings and an
 * invoice-number range and ordered by invoice number. GetInvoice then splits the raw Invoice
 * column into fields and fills in debtor, amounts, KID and due date by fixed position.
 * ParseDecimal converts the comma-decimal amount text.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Data;
    using System.Globalization;

    using Galsarix.Ics.Client.Api;
    using Galsarix.Ics.Client.Core;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;

    public class UniTransImplementation : SqlImplementationBase<UniTransSettings>
    {
        public UniTransImplementation(UniTransSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Used when writing the StartDate filter into the query as a compact year-month-day
        /// literal.
        /// </summary>
        protected override string StringDateFormat
        {
            get
            {
                return "yyyyMMdd";
            }
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);

            // The Invoice column holds one record with fields separated by the DEL character
            // (U+007F); the indexes below need at least 27 fields, or an IndexOutOfRangeException
            // is thrown.
            string[] lineFields = ReadString(reader, "Invoice").Split('\u007F');

            invoice.Debtor.Name = lineFields[2];

            invoice.Debtor.Address.Address1 = lineFields[3];
            invoice.Debtor.Address.Address2 = lineFields[4];
            invoice.Debtor.Address.ZipCode = lineFields[5];
            invoice.Debtor.Address.City = lineFields[6];
            invoice.Debtor.Address.CountryCode = lineFields[7];
            invoice.Debtor.Address.Country = lineFields[8];

            invoice.VatAmount = ParseDecimal(lineFields[10]);
            invoice.Amount = ParseDecimal(lineFields[11]);

            invoice.Kid = lineFields[13];

            invoice.NetAmount = ParseDecimal(lineFields[26]);

            try
            {
                // Due dates are read with Norwegian culture rules; a failure is rethrown with the
                // raw text so the bad value shows in the message.
                invoice.DateDue = DateTime.Parse(lineFields[23], CultureInfo.GetCultureInfo("nb-NO"));
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("Failed to parse '{0}' as due date", lineFields[23]), exception);
            }

            return invoice;
        }

        private static decimal ParseDecimal(string value)
        {
            var cleaned = value;
            try
            {
                // Dots are dropped as thousand separators and the comma becomes the invariant
                // decimal point, so "1.234,50" becomes "1234,50", then "1234.50", parsing to
                // 1234.50.
                cleaned = cleaned
                    .Replace(".", string.Empty)
                    .Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);

                return decimal.Parse(cleaned, CultureInfo.InvariantCulture);
            }
            catch (Exception exception)
            {
                throw new Exception(
                    string.Format("Failed to parse '{0}' (raw '{1}') as decimal", cleaned, value), exception);
            }
        }

        /// <summary>
        /// A null range or an open-only export request is rejected before any command is built.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            if (exportOpenOnly)
            {
                throw new NotSupportedException("exportOpenOnly is not supported");
            }

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;

            // The transaction's database name fills the {0} placeholder and ObjectOwner fills {1}
            // when the query is formatted below.
            IDbConnection transactionConnection = transaction.Connection;

            string query = @"select ";

            // A TOP clause limits the number of rows returned when MaximumRows is set.
            if (Settings.MaximumRows.HasValue)
            {
                query = query + @"top " + Settings.MaximumRows.Value + " ";
            }

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                // Adds a CashInvoice column that is 1 for rows matching the configured criteria
                // and 0 otherwise.
                query = query + @"CASE WHEN (" + Settings.CashInvoiceCriteria + @") THEN 1 ELSE 0 END CashInvoice, ";
            }

            // Only rows with line type 'FF' and a positive invoice number are selected.
            query = query + @"i.Faktura Invoice, i.FakturaNr InvoiceNumber, i.KundeNr CustomerNumber, i.FakturaDato InvoiceDate, c.ValutaKode CurrencyCode 
FROM [{0}].[{1}].Faktura i 
INNER JOIN [{0}].[{1}].Kunde c 
ON c.KundeNr = i.KundeNr 
WHERE i.LinjeType = 'FF' AND i.FakturaNr > 0 ";

            if (! string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query = query + " and (" + Settings.SqlFilter + ")";
            }

            // Both range bounds are inclusive; either can be left open.
            if (range.From != null)
            {
                query += " and i.FakturaNr >= " + range.From;
            }

            if (range.To != null)
            {
                query += " and i.FakturaNr <= " + range.To;
            }

            if (Settings.StartDate != null)
            {
                query += string.Format(
                        " AND i.FakturaDato >= {0}",
                        Settings.StartDate.Value.ToString(StringDateFormat, CultureInfo.InvariantCulture));
            }

            query += @"
ORDER BY i.FakturaNr";

            query = string.Format(
                    query,
                    transactionConnection.Database,
                    Settings.ObjectOwner);

            command.CommandText = query;

            return command;
        }
    }
}
