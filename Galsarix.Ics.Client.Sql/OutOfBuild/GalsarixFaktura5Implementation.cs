/*
 * Reads both invoices and credit notes from a Galsarix Faktura 5 database, limited to one dealer.
 * FetchInvoiceRanges runs the base fetch twice and flips _creditNoteMode before each pass. That
 * flag steers CreateSelectInvoicesCommand, which chooses the source table and columns, and
 * GetInvoice, which sets the voucher type and KID. Both kinds take their number, date, address
 * label and currency from fsSalesDocument. The debtor's name and address are parsed from the
 * multi-line AddressLabel.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using FileFormats;
    using Library;
    using ServiceContracts;

    /// <summary>
    /// Represents a Galsarix Faktura version 5 (MS Sql) database importer
    /// </summary>
    public class GalsarixFaktura5Implementation : SqlImplementationBase<GalsarixFaktura5Settings>
    {
        private readonly FileFormats.AddressExtractor _addressExtractor = new AddressExtractor();
        /// <summary>
        /// This flag is shared state read by the overrides while the base fetch runs, so it must be
        /// set before each base call. After FetchInvoiceRanges returns it stays true.
        /// </summary>
        private bool _creditNoteMode = false;

        public GalsarixFaktura5Implementation(GalsarixFaktura5Settings settings)
            : base(settings)
        { }

        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            var vouchers = new List<IVoucher>();

            // First get normal invoices
            _creditNoteMode = false;
            // Invoices are fetched first and credit notes second, and the returned list keeps that
            // order.
            vouchers.AddRange(base.FetchInvoiceRanges(ranges, exportOpenOnly));

            // Then get credit notes
            _creditNoteMode = true;
            vouchers.AddRange(base.FetchInvoiceRanges(ranges, exportOpenOnly));

            return vouchers;
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            Invoice invoice = base.GetInvoice(reader, debtor, range);

            // Credit notes get the Credit voucher type and no KID. Invoices get a KID made of the
            // number followed by its modulus-10 check digit.
            if (_creditNoteMode)
            {
                invoice.VoucherType = VoucherType.Credit;
            }
            else
            {
                invoice.VoucherType = VoucherType.Invoice;
                invoice.Kid = invoice.Number.ToString() + Modulus10.GetLuhnCheckDigit(invoice.Number.ToString());
            }

            // The label is split on '\n' and each line is trimmed, so "\r\n" line ends leave no
            // stray '\r'. The first line becomes the debtor name and the remaining lines go to the
            // extractor. For example "Firm\r\nStreet 1\r\n1234 Town" gives the name "Firm".
            var lines = ReadString(reader, "AddressLabel").Split('\n').Select(l => l.Trim()).ToArray();
            invoice.Debtor.Name = lines.First();
            invoice.Debtor.Address = _addressExtractor.Extract(string.Join(Environment.NewLine, lines.Skip(1))).AsWcfAddress();
            
            return invoice;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection,
            IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException("range");
            // Every query is limited to one dealer, so a zero or negative DealerId is rejected
            // before any SQL is built.
            if (Settings.DealerId <= 0) throw new Exception("DealerId must be specified");

            string sql = @"SELECT 
s.Id SourceEntryId,
s.Number InvoiceNumber,
s.Created InvoiceDate, ";

            // Only invoices have a due date. Credit notes instead select the number of the invoice
            // they credit, through the ci join on i.Invoice.
            if (!_creditNoteMode)
                sql += "i.Due DueDate, ";
            else
                sql += "ci.Number CreditInvoiceNumber, ";

            // The mode-specific table is always aliased i, and its Id is joined to
            // fsSalesDocument's Id.
            sql += @"c.CustomerNumber, 
c.Email, 
c.Name, 
c.OrganisationNumber,
s.AddressLabel, 
cur.IsoCode CurrencyCode,
details.*
FROM [" + (_creditNoteMode ? "fsCreditNote" : "fsInvoice") + @"] i ";
            if (_creditNoteMode) sql += "LEFT OUTER JOIN [fsSalesDocument] ci ON ci.Id = i.Invoice ";
            // Line totals are summed per SalesDocument, and the INNER JOIN leaves out documents
            // with no items. Cancelled documents are excluded.
            sql += @"
INNER JOIN [fsSalesDocument] s ON s.Id = i.Id
INNER JOIN (SELECT SalesDocument InvoiceID, SUM(NetTotal) NetAmount, SUM(TaxTotal) VatAmount, SUM(Total) Amount FROM [fsInvoiceItem] GROUP BY SalesDocument) details ON details.InvoiceID = s.ID
INNER JOIN [fsCurrency] cur ON cur.Id = s.Currency
LEFT OUTER JOIN [fsCompanyProfile] c ON c.Id = s.CompanyProfile
WHERE s.IsCancelled = 0 AND s.Dealer = " + Settings.DealerId;

            if (range.From.HasValue)
                sql += string.Format(" AND s.Number >= {0}", range.From.Value);
            if (range.To.HasValue)
                sql += string.Format(" AND s.Number <= {0}", range.To.Value);
            if (exportOpenOnly)
                sql += " AND s.IsPaid = 0";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += " AND (" + Settings.SqlFilter + ") ";
            if (Settings.StartDate.HasValue)
                sql += string.Format(" AND s.Created >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));

            sql += " ORDER BY s.Number";

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = sql;

            return command;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection,
            IDbTransaction transaction, Invoice[] invoices)
        {
            if (invoices == null) throw new ArgumentNullException("invoices");

            // Lines are matched on the sales document Id through each invoice's SourceEntryId,
            // which the header query fills from s.Id, rather than on the document number.
            var sql = @"SELECT 
                            s.Number InvoiceNumber, 
                            l.NetTotal NetAmount, 
                            l.TaxTotal VatAmount,
                            l.Total Amount,
                            l.Quantity,
                            l.Description Text
                            FROM [fsInvoiceItem] l
                            INNER JOIN [fsSalesDocument] s ON s.Id = l.SalesDocument
                            WHERE " + string.Format(" s.ID IN ({0})", string.Join(",", invoices.Select(i => i.SourceEntryId).ToArray()));
            sql += " ORDER BY s.Number, l.Id";

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = sql;

            return command;
        }
    }
}
