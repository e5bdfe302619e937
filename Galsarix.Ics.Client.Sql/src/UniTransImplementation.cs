/*
 * Reads invoices from UniTrans tables. CreateSelectInvoicesCommand builds a query over Faktura
 * joined to Kunde. GetInvoice lets the base class build each invoice, then overwrites debtor,
 * amount, Kid and due date fields from the Invoice column. That column holds one record whose
 * fields are separated by the 0x7F character, and its amounts go through ParseDecimal, which reads
 * comma-decimal text.
 */
using System;
using System.Data;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class UniTransImplementation : SqlImplementationBase<UniTransSettings>
    {
        public UniTransImplementation(UniTransSettings settings) : base(settings)
        { }

        /// <summary>
        /// Format used to write Settings.StartDate into the WHERE clause.
        /// </summary>
        protected override string StringDateFormat => "yyyyMMdd";

		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
		{
			var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            // Fields are taken by position, so the record needs at least 27 fields or indexing
            // throws.
            var props = reader.ReadString("Invoice").Split('\x7f');
            invoice.Debtor.Name = props[2];
            invoice.Debtor.Address.Address1 = props[3];
            invoice.Debtor.Address.Address2 = props[4];
            invoice.Debtor.Address.ZipCode =  props[5];
            invoice.Debtor.Address.City = props[6];
            invoice.Debtor.Address.CountryCode = props[7];
            invoice.Debtor.Address.Country = props[8];
            invoice.VatAmount = ParseDecimal(props[10]);
            invoice.Amount = ParseDecimal(props[11]);
            invoice.Kid = props[13];
            invoice.NetAmount = ParseDecimal(props[26]);
            try
            {
                // The due date text is parsed with nb-NO culture rules, and a failure reports the
                // text that could not be parsed.
                invoice.DateDue = DateTime.Parse(props[23], System.Globalization.CultureInfo.GetCultureInfo("nb-NO"));
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to parse '" + props[23] + "' as due date", ex);
            }
            return invoice;
        }

        /// <summary>
        /// Treats dots as thousands separators and the comma as the decimal separator. For example,
        /// "1.234,50" becomes "1234,50", then "1234.50", which parses as 1234.50. Errors report
        /// both the raw and the normalised text.
        /// </summary>
        private static decimal ParseDecimal(string value)
        {
            var normalized = value;
            try
            {
                normalized = normalized.Replace(".", "").Replace(",", System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                return decimal.Parse(normalized, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to parse '" + normalized + "' (raw '" + value + "') as decimal", ex);
            }
        }

        /// <summary>
        /// Builds the invoice SELECT as text and rejects exportOpenOnly. The transaction must not
        /// be null, because the database name is read from its connection.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if(range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }
            if(exportOpenOnly)
            {
                throw new NotSupportedException("exportOpenOnly is not supported");
            }

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            var dbConnection = transaction.Connection;
            string sql = "select ";
            if(Settings.MaximumRows != null)
            {
                sql += "top " + Settings.MaximumRows.Value.ToString() + " ";
            }
            // Optional CashInvoice column, which is 1 when the configured SQL condition holds for
            // the row and 0 otherwise.
            if(!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                sql +=  "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";
            }
            // Only rows with LinjeType 'FF' and a positive invoice number are selected. The {0}
            // and {1} placeholders are filled in by string.Format at the end.
            sql += "i.Faktura Invoice, i.FakturaNr InvoiceNumber, i.KundeNr CustomerNumber, i.FakturaDato InvoiceDate, c.ValutaKode CurrencyCode " +
                "FROM [{0}].[{1}].Faktura i " +
                "INNER JOIN [{0}].[{1}].Kunde c ON c.KundeNr = i.KundeNr " +
                "WHERE i.LinjeType = 'FF' AND i.FakturaNr > 0 ";
            if(!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " and (" + Settings.SqlFilter + ")";
            }
            // Range bounds are inclusive and apply to the invoice number.
            if(range.From.HasValue)
            {
                sql += " and i.FakturaNr >= " + range.From.Value.ToString();
            }
            if(range.To.HasValue)
            {
                sql += " and i.FakturaNr <= " + range.To.Value.ToString();
            }
            if (Settings.StartDate.HasValue)
            {
                // StartDate is inserted unquoted as yyyyMMdd digits.
                sql += $" AND i.FakturaDato >= {Settings.StartDate.Value.ToString(StringDateFormat, System.Globalization.CultureInfo.InvariantCulture)}";
            }
            sql += " ORDER BY i.FakturaNr";
            // Format runs over the whole text, including SqlFilter and CashInvoiceCriteria, so any
            // braces in those settings are read as format items.
            sql = string.Format(sql, dbConnection.Database, Settings.ObjectOwner);
            command.CommandText = sql;
            return command;
        }
    }
}
