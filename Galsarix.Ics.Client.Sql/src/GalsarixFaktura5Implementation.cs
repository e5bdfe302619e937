/*
 * Exports both invoices and credit notes for one dealer from a sales database in which each
 * invoice or credit note row shares its Id with a sales document row. FetchInvoiceRanges runs the
 * base fetch twice, toggling _creditNoteMode, and the query builder and GetInvoice read that flag
 * to choose the source table, the extra columns and the voucher type. GetInvoice also takes the
 * debtor name and address from the document's address label and can attach a PDF of the printed
 * document. Invoice lines are then selected by the documents' source ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Client.Api;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Attachment = Galsarix.Ics.ServiceContracts.Attachment;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;

namespace Galsarix.Ics.Client.Sql
{
    public class GalsarixFaktura5Implementation : SqlImplementationBase<GalsarixFaktura5Settings>
    {
        private readonly AddressExtractor _addressExtractor = new AddressExtractor();

        public GalsarixFaktura5Implementation(GalsarixFaktura5Settings settings) : base(settings)
        {
        }

        /// <summary>
        /// Set only by FetchInvoiceRanges and read by GetInvoice and CreateSelectInvoicesCommand,
        /// so their output depends on which pass is active; the flag stays true after a fetch ends.
        /// </summary>
        private bool _creditNoteMode;

        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            var result = new List<IVoucher>();

            // Invoices are fetched first and credit notes second over the same ranges, so the
            // returned list holds every invoice before any credit note.
            _creditNoteMode = false;
            result.AddRange(base.FetchInvoiceRanges(ranges, exportOpenOnly));
            _creditNoteMode = true;
            result.AddRange(base.FetchInvoiceRanges(ranges, exportOpenOnly));

            return result;
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            // Credit notes get no Kid; invoices get their number followed by the check digit from
            // Modulus10.GetLuhnCheckDigit.
            if (_creditNoteMode)
            {
                invoice.VoucherType = VoucherType.CreditVoucher;
            }
            else
            {
                invoice.VoucherType = VoucherType.Voucher;
                invoice.Kid = invoice.Number.ToString() + Modulus10.GetLuhnCheckDigit(invoice.Number.ToString());
            }

            // The label's first line is the debtor name and the rest is the address text; Trim
            // also removes a trailing carriage return left by splitting on '\n' alone.
            var addressLines =
                reader.ReadString("AddressLabel").Split('\n').Select(l => l.Trim()).ToArray();
            invoice.Debtor.Name = addressLines.First();
            invoice.Debtor.Address = _addressExtractor
                .Extract(string.Join(Environment.NewLine, addressLines.Skip(1)), false).AsWcfAddress();

            // When enabled, each invoice triggers its own synchronous download of the rendered
            // PDF, keyed by SourceEntryId; a failed request throws out of GetInvoice.
            if (Settings.GetPrintedInvoices)
            {
                using (var client = new System.Net.WebClient())
                {
                    invoice.PrintedInvoice = new Attachment
                    {
                        Name = invoice.GetName() + ".pdf",
                        ContentType = "application/pdf",
                        File = client.DownloadData("https://pdf-service.example/Services/GetPdf?secret=YOUR_SECRET_HERE&documentId=" + invoice.SourceEntryId)
                    };
                }
            }

            return invoice;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));
            // A zero or negative DealerId is rejected because every query is restricted to one
            // dealer.
            if (Settings.DealerId <= 0)
                throw new Exception("DealerId must be specified");

            var selectInvoices = @"SELECT 
s.Id SourceEntryId,
s.Number InvoiceNumber,
s.Created InvoiceDate, ";

            // Credit notes report the number of the invoice they credit as CreditInvoiceNumber,
            // while invoices report their due date instead.
            if (_creditNoteMode)
                selectInvoices += "ci.Number CreditInvoiceNumber, ";
            else
                selectInvoices += "i.Due DueDate, ";

            // Email prefers BillingEmail and falls back to Email when the billing address is null
            // or empty.
            selectInvoices += @"c.CustomerNumber, 
(CASE WHEN c.BillingEmail <> '' AND c.BillingEmail IS NOT NULL THEN c.BillingEmail ELSE c.Email END) AS Email, 
c.Name, 
c.OrganisationNumber,
s.AddressLabel, 
cur.IsoCode CurrencyCode,
details.*
FROM [" + (_creditNoteMode ? "fsCreditNote" : "fsInvoice") + "] i ";

            if (_creditNoteMode)
                selectInvoices += "LEFT OUTER JOIN [fsSalesDocument] ci ON ci.Id = i.Invoice ";

            // The inner joins drop documents with no item rows or no matching currency; cancelled
            // documents and other dealers' documents are excluded.
            selectInvoices += @"
INNER JOIN [fsSalesDocument] s ON s.Id = i.Id
INNER JOIN (SELECT SalesDocument InvoiceID, SUM(NetTotal) NetAmount, SUM(TaxTotal) VatAmount, SUM(Total) Amount FROM [fsInvoiceItem] GROUP BY SalesDocument) details ON details.InvoiceID = s.ID
INNER JOIN [fsCurrency] cur ON cur.Id = s.Currency
LEFT OUTER JOIN [fsCompanyProfile] c ON c.Id = s.CompanyProfile
WHERE s.IsCancelled = 0 AND s.Dealer = " + Settings.DealerId;

            // Range bounds are inclusive and compare against the sales document Number.
            if (range.From.HasValue)
                selectInvoices += $" AND s.Number >= {range.From.Value}";
            if (range.To.HasValue)
                selectInvoices += $" AND s.Number <= {range.To.Value}";
            if (exportOpenOnly)
                selectInvoices += " AND s.IsPaid = 0";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                selectInvoices += " AND (" + Settings.SqlFilter + ") ";
            }
            if (Settings.StartDate.HasValue)
                selectInvoices +=
                    $" AND s.Created >= '{Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture)}'";

            selectInvoices += " ORDER BY s.Number";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = selectInvoices;
            return command;
        }

        /// <summary>
        /// Lines are matched by SourceEntryId, which is the sales document Id selected above, so
        /// one method serves both invoice and credit note batches; results are ordered by number
        /// and then item Id.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            if (invoices == null)
                throw new ArgumentNullException(nameof(invoices));

            var selectInvoiceLines = @"SELECT 
                            s.Number InvoiceNumber, 
                            l.NetTotal NetAmount, 
                            l.TaxTotal VatAmount,
                            l.Total Amount,
                            l.Quantity,
                            l.Description Text
                            FROM [fsInvoiceItem] l
                            INNER JOIN [fsSalesDocument] s ON s.Id = l.SalesDocument
                            WHERE " + $" s.ID IN ({string.Join(",", invoices.Select(i => i.SourceEntryId.ToString()).ToArray())})";

            selectInvoiceLines += " ORDER BY s.Number, l.Id";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = selectInvoiceLines;
            return command;
        }
    }
}
