/*
 * Reads invoices and their lines through OLE DB, with invoice numbers compared as zero-padded
 * eight-character text. The invoice and line queries pad numbers to match, while mapping strips
 * the zeros for output and FindInvoiceByNumber strips them before matching. Row mapping rebuilds
 * debtor and delivery addresses with one AddressExtractor, clears due dates before _minDate and
 * derives a KID from customer and transaction ids. Line VAT is recomputed from a percentage rate,
 * and the schema listing commands return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Galsarix.Ics.Client.Files;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class AjourOfficeImplementation : SqlImplementationBase<AjourOfficeSettings>
    {
        private readonly AddressExtractor _address = new AddressExtractor();
        /// <summary>
        /// Lower bound for due dates; earlier set values become null in GetInvoice, while a null
        /// due date stays null.
        /// </summary>
        private readonly DateTime _minDate = new DateTime(1900, 01, 01);

        public AjourOfficeImplementation(AjourOfficeSettings settings) : base(settings) { }

        protected override IDbConnection CreateConnection()
        {
            return new System.Data.OleDb.OleDbConnection(Settings.ConnectionString);
        }
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            Invoice invoice = base.GetInvoice(reader, debtor, range);
            // Address1, Address2 and Address3 are joined with newlines, trimmed and parsed into a
            // new address that replaces the one from the base mapping.
            invoice.Debtor.Address = _address.Extract((invoice.Debtor.Address.Address1 + Environment.NewLine + invoice.Debtor.Address.Address2 + Environment.NewLine + ReadString(reader, "Address3")).Trim()).AsWcfAddress();
            invoice.Debtor.Address.Country = ReadString(reader, "Country");
            if (invoice.DateDue != null)
            {
                if (invoice.DateDue < _minDate) invoice.DateDue = null;
            }
            var deliveryAddress = ReadString(reader, "DeliveryAddress");
            // Parsed only when the column has text; otherwise the invoice keeps what the base
            // mapping set.
            if (!string.IsNullOrEmpty(deliveryAddress))
                invoice.DeliveryAddress = _address.Extract(deliveryAddress).AsWcfAddress();
            // Strips padding from the invoice and customer numbers, so "00000042" becomes "42".
            invoice.NumberFormatted = invoice.NumberFormatted.TrimStart('0');
            invoice.Debtor.Number = invoice.Debtor.Number.TrimStart('0');
            // Drops the first character of each id, joins them and appends a Luhn check digit:
            // "A123" and "B45" give "12345" plus its digit. Each id needs at least one character,
            // or Substring throws.
            invoice.Kid = Modulus10.AddLuhnCheckDigit(ReadString(reader, "CustomerId").Substring(1) + ReadString(reader, "TransactionId").Substring(1));
            return invoice;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // Open-only export and formatted-number ranges are rejected; only plain numeric ranges
            // pass.
            if (range == null) throw new ArgumentNullException("range");
            if (exportOpenOnly) throw new NotSupportedException("exportOpenOnly is not yet supported");
            if (!String.IsNullOrEmpty(range.NumberFormat)) throw new NotSupportedException("Formatted numbers are not supported");

            var queryFormat = "SELECT ";

            if (Settings.MaximumRows.HasValue)
                queryFormat += "TOP " + Settings.MaximumRows.Value;

            // Each optional flag column yields -1 when its criteria hold and 0 otherwise, and ends
            // with a comma so the fixed column list can follow.
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                queryFormat += " IIF((" + Settings.NoDebtorMonitoringCriteria + "),-1,0) AS NoDebtorMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                queryFormat += " IIF((" + Settings.NoInvoiceMonitoringCriteria + "),-1,0) AS NoMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                queryFormat += " IIF((" + Settings.CashInvoiceCriteria + "),-1,0) AS CashInvoice, ";
            }

            // a_land is joined twice: once by the customer's land id for Country and once by the
            // invoice's valuta id for CurrencyCode. Only transtype F or K rows are read.
            queryFormat += @" f.faktnr AS InvoiceNumber,
f.levkunid AS CustomerId,
f.transid AS TransactionId,
k.levkunnr AS CustomerNumber,
k.adr1 AS Address1,
k.adr2 AS Address2,
k.adr3 AS Address3,
k.faktnavn AS Name,
k.tel AS Phone,
k.epost AS Email,
f.forfdato AS DueDate,
f.regdato AS InvoiceDate,
f.levadr AS DeliveryAddress,
f.faktbelop AS Amount,
f.grunnbelop AS NetAmount,
f.mvabelop AS VatAmount,
valuta.valutakode AS CurrencyCode,
land.land_e AS Country
FROM r_faktur AS f, r_lev AS k, [../a_land] AS land, [../a_land] AS valuta
Where k.levkunid = f.levkunid AND valuta.valutaid = f.valutaid AND land.landid = k.landid AND (f.transtype='F' OR f.transtype='K')";
            // Bounds are padded and quoted so text order matches numeric order: From 42 becomes
            // '00000042', which sorts below '00000100'.
            if (range.From.HasValue)
                queryFormat += string.Format(" and f.faktnr >= '{0}'", range.From.Value.ToString().PadLeft(8, '0'));
            if (range.To.HasValue)
                queryFormat += string.Format(" and f.faktnr <= '{0}'", range.To.Value.ToString().PadLeft(8, '0'));
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                queryFormat += " and (" + Settings.SqlFilter + ") ";
            if (Settings.StartDate.HasValue)
                queryFormat += string.Format(" and f.regdato >= datetime({0}, {1}, {2})", Settings.StartDate.Value.Year, Settings.StartDate.Value.Month, Settings.StartDate.Value.Day);
            queryFormat += " order by f.faktnr";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = queryFormat;
            return command;
        }
        protected override Invoice FindInvoiceByNumber(string number, IEnumerable<Invoice> invoices)
        {
            // The search number is trimmed so it matches the trimmed numbers produced by
            // GetInvoice.
            number = number.TrimStart('0');
            return base.FindInvoiceByNumber(number, invoices);
        }

        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var line = base.GetInvoiceLine(reader);
            var vatRate = ReadDecimal(reader, "VatRate");
            if (vatRate.HasValue)
            {
                // Recomputed from the percentage rate when present, e.g. 25 / 100 * 200 net = 50;
                // without a rate the base value stays.
                line.VatAmount = vatRate.Value / 100 * line.NetAmount;
            }


            return line;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            if (invoices == null) throw new ArgumentNullException("invoices");

            var queryFormat = @"SELECT 
                            f.faktnr AS [InvoiceNumber], 
                            l.belop AS [NetAmount],
                            (l.enhpris*l.antall) AS [Amount],
                            l.mva VatRate,
                            l.varetekst AS [Text],
                            l.antall AS Quantity
                            FROM r_fakvar AS l, r_faktur AS f
                            WHERE f.transid = l.transid and (f.transtype='F' OR f.transtype='K')";
            // Numbers are padded and quoted for the IN list: 42 and 7 give IN
            // ('00000042','00000007').
            queryFormat += string.Format(" AND f.faktnr IN ('{0}')", string.Join("','", invoices.Select(i => i.Number.ToString().PadLeft(8, '0')).ToArray()));
            queryFormat += " ORDER BY f.faktnr";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = queryFormat;
            return command;
        }

        protected override bool RequiresFirstAndLastWithSameDigits { get { return true; } }

        /// <summary>
        /// The column, table and database listing commands all return null for this source.
        /// </summary>
        protected override IDbCommand CreateSelectColumnsCommand(IDbTransaction transaction, string objectOwner, string tableName)
        {
            return null;
        }

        protected override IDbCommand CreateSelectTablesCommand(IDbConnection connection, IDbTransaction transaction)
        {
            return null;
        }

        protected override IDbCommand CreateSelectDatabasesCommand(IDbConnection connection, IDbTransaction transaction, string query)
        {
            return null;
        }



    }
}
