/*
 * Reads invoices and their lines from an OLE DB database by building SQL text for the base class
 * to run, then reshapes each row. Invoice numbers are stored zero-padded to eight characters. The
 * queries pad range bounds and line lookups to that width, while the returned invoices and debtor
 * numbers, and numbers passed to FindInvoiceByNumber, have leading zeros stripped. Payment
 * selection throws, and the schema-listing commands return null.
 */
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using Address = Galsarix.Ics.ServiceContracts.Address;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace Galsarix.Ics.Client.Sql
{
    public class AjourOfficeImplementation : SqlImplementationBase<AjourOfficeSettings>
    {
        /// <summary>
        /// One parser instance is shared for both the debtor address and the delivery address of
        /// every invoice.
        /// </summary>
        private readonly AddressExtractor _addressExtractor = new AddressExtractor();
        /// <summary>
        /// Due dates earlier than this are treated as absent.
        /// </summary>
        private readonly DateTime _minDate = new DateTime(1900, 1, 1);

        public AjourOfficeImplementation(AjourOfficeSettings settings)
            : base(settings)
        {
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            return new OleDbConnection(Settings.ConnectionString);
        }


        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var result = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            // Joins Address1 and Address2 from the base result with the Address3 column, one per
            // line, and parses the trimmed text. If AsWcfAddress yields null, an empty Address is
            // used so the Country assignment below has a target.
            result.Debtor.Address = _addressExtractor.Extract((result.Debtor.Address.Address1 + Environment.NewLine + result.Debtor.Address.Address2 + Environment.NewLine + reader.ReadString("Address3"))
                                                          .Trim(), false).AsWcfAddress() ?? new Address();
            // Set after parsing, so this joined country name replaces whatever country the
            // extractor may have found in the text.
            result.Debtor.Address.Country = reader.ReadString("Country");
            // For example, a stored due date of 1899-12-30 becomes null.
            if (result.DateDue != null && result.DateDue.Value < _minDate)
                result.DateDue = null;
            // There is no fallback here, so DeliveryAddress can remain null.
            result.DeliveryAddress = _addressExtractor.Extract(reader.ReadString("DeliveryAddress"), false).AsWcfAddress();

            // For example, "00001234" becomes "1234", the same form FindInvoiceByNumber reduces
            // its input to.
            result.NumberFormatted = result.NumberFormatted.TrimStart('0');
            result.Debtor.Number = result.Debtor.Number.TrimStart('0');
            // Drops the first character of CustomerId and of TransactionId, concatenates the rest
            // and appends a Luhn digit. For example, "1234" and "9567" give "234567" before the
            // check digit. Each value needs at least one character or Substring throws.
            result.Kid = Modulus10.AddLuhnCheckDigit(reader.ReadString("CustomerId")
                                                         .Substring(1) + reader.ReadString("TransactionId")
                                                                               .Substring(1));
            return result;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // Only numeric, unformatted ranges with every invoice state are handled; other
            // requests are rejected before any SQL is built.
            if (range == null) throw new ArgumentNullException("range");
            if (exportOpenOnly)
                throw new NotSupportedException("exportOpenOnly is not yet supported");

            if (!string.IsNullOrEmpty(range.NumberFormat))
                throw new NotSupportedException("Formatted numbers are not supported");

            string sql = @"SELECT ";
            // The select list that follows begins with a space, so "TOP n" stays separated from
            // it.
            if (Settings.MaximumRows.HasValue)
                sql += @"TOP " + Settings.MaximumRows.Value;
            // Each criterion is a raw SQL boolean expression inserted verbatim and turned into a
            // -1/0 flag column. The trailing comma joins it to the fixed column list.
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                sql += @" IIF((" + Settings.NoDebtorMonitoringCriteria + "),-1,0) AS NoDebtorMonitoring, ";
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                sql += @" IIF((" + Settings.NoInvoiceMonitoringCriteria + @"),-1,0) AS NoMonitoring, ";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                sql += @" IIF((" + Settings.CashInvoiceCriteria + @"),-1,0) AS CashInvoice, ";

            // The lookup table is joined twice, once for the customer's country and once for the
            // invoice currency. Only transaction types 'F' and 'K' are read.
            sql += @" f.faktnr AS InvoiceNumber,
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

            // The bound is padded to eight characters so the text comparison orders like a numeric
            // one. For example, From 123 gives '00000123'.
            if (range.From != null)
                sql += string.Format(" and f.faktnr >= '{0}'", range.From.Value.ToString().PadLeft(8, '0'));
            if (range.To != null)
                sql += string.Format(" and f.faktnr <= '{0}'", range.To.Value.ToString().PadLeft(8, '0'));
            // The filter text is inserted as is and is wrapped in parentheses so its own OR
            // clauses cannot escape the AND chain.
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += @" and (" + Settings.SqlFilter + ") ";
            // The date is written as a datetime(year, month, day) call built from the numeric
            // parts and compared with the registration date.
            if (Settings.StartDate.HasValue)
                sql += string.Format(" and f.regdato >= datetime({0}, {1}, {2})", Settings.StartDate.Value.Year,
                    Settings.StartDate.Value.Month, Settings.StartDate.Value.Day);
            sql += " order by f.faktnr";

            // The caller owns and executes the command, which runs within the given transaction.
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = sql;
            return cmd;
        }

        protected override Invoice FindInvoiceByNumber(string number, IEnumerable<Invoice> invoices)
        {
            // In this case, we seem to lose the leading zeros along the way. This means we might 
            // receive an invoice number where we've already lost the leading zero(s).
            // Example: if invoice numbers all are eight digits, we might get a number here with only 
            // seven characters while trying to find the invoice.
            number = number.TrimStart('0');

            return base.FindInvoiceByNumber(number, invoices);
        }

        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var result = base.GetInvoiceLine(reader);

            var vatRate = reader.ReadDecimal("VatRate");
            if (vatRate != null)
                result.VatAmount = (vatRate.Value / 100M) * result.NetAmount;
            return result;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection,
            IDbTransaction transaction, Invoice[] invoices)
        {
            if (invoices == null) throw new ArgumentNullException("invoices");

            // Amount is recomputed as unit price times quantity, while NetAmount is read as
            // stored.
            string sql = @"SELECT 
                            f.faktnr AS [InvoiceNumber], 
                            l.belop AS [NetAmount],
                            (l.enhpris*l.antall) AS [Amount],
                            l.mva VatRate,
                            l.varetekst AS [Text],
                            l.antall AS Quantity
                            FROM r_fakvar AS l, r_faktur AS f
                            WHERE f.transid = l.transid and (f.transtype='F' OR f.transtype='K')";


            // Line numbers are padded to eight characters to match the stored invoice numbers. An
            // empty array gives IN (''), which matches no rows. Transaction types 'F' and 'K' are
            // read, as in the invoice query.
            sql += string.Format(" AND f.faktnr IN ('{0}')",
                string.Join("','", invoices.Select(i => i.Number.ToString().PadLeft(8, '0')).ToArray()));

            sql += " ORDER BY f.faktnr";

            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = sql;
            return cmd;
        }

        protected override bool RequiresFirstAndLastWithSameDigits => true;

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            // Every call throws, so payments cannot be exported through this implementation.
            throw new NotSupportedException();
        }

        protected override IDbCommand CreateSelectColumnsCommand(IDbTransaction transaction, string objectOwner,
            string tableName)
        {
            // Not supported.
            return null;
        }

        protected override IDbCommand CreateSelectTablesCommand(IDbConnection connection, IDbTransaction transaction)
        {
            // Not supported.
            return null;
        }

        protected override IDbCommand CreateSelectDatabasesCommand(IDbConnection connection, IDbTransaction transaction,
            string query)
        {
            // Not supported.
            return null;
        }
    }
}
