/*
 * Turns a semicolon-separated Talenom sales-ledger export into vouchers, one per invoice number.
 * Read decodes the whole stream with the injected encoding and parses the optional status filter.
 * CsvFileToVouchers skips the header row, groups rows by invoice number and requires one status
 * per invoice. It builds each voucher from its first row plus sums over all rows, mapping each row
 * through ToInvoiceLines. When given several streams, only the last one is read.
 */
using Galsarix.Ics.Library;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats.Talenom
{
	[DisplayName("Talenom Invoices From Sales Ledger Reader")]
	[FileFormatType(FileFormatType.CommaSeparatedValues)]
	public class TalenomSalesLedgerCsvFileReader : IMultipleInvoicesFileReader
	{
		private readonly Encoding _encoding;

		private ILog Log { get; } = LogManager.GetLogger(typeof(TalenomSalesLedgerCsvFileReader));

		[Description("Comma separated list of invoices to return (or leave empty for all statuses). Lähetetty=Sent/Posted/Unpaid, Maksettu=Paid")]
		public string? StatusFilters { get; set; }

		public TalenomSalesLedgerCsvFileReader([NotNull] Encoding encoding)
		{
			_encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
		}

		public IEnumerable<IVoucher> Read(Stream stream)
		{
			using var sr = new StreamReader(stream, _encoding);
			// Splits on comma or semicolon and trims, so "Maksettu; Lähetetty" gives two filters.
			// A null list means no filtering downstream.
			var statusFilterList = StatusFilters.IfNotNullOrWhiteSpace()?.Split(',', ';').Select(l => l.Trim()).WhereNotNullOrWhiteSpace().ToReadOnlyList();
			var file = sr.ReadToEnd();
			if (stream is FileStream fs) Log.Debug("Reading file: " + fs.Name);
			return CsvFileToVouchers(file, statusFilterList);
		}

		/// <summary>
		/// As an iterator, this parses nothing until the caller enumerates. The text is already in
		/// memory, so the disposed StreamReader in Read does not matter.
		/// </summary>
		private static IEnumerable<IVoucher>? CsvFileToVouchers(string csvFile, IReadOnlyList<string>? statusFilterList)
		{
			// startRowIndex 1 skips the header row. Each line's number is its position after that
			// header. A null split result ends the sequence with no vouchers.
			var allLines = csvFile.SplitToCsvLines(startRowIndex: 1)?.Select((line, i) => new TalenomSalesLedgerCsvLine(i, line, ";", ';', "\""));
			if (allLines == null) yield break;

			// GroupBy keeps all rows of an invoice together even when rows of different invoices
			// interleave in the file.
			var vouchers = allLines.GroupBy(l => new { l.InvoiceNumber });
			foreach (var voucherLines in vouchers)
			{
				var first = voucherLines.First();
				// Dates, customer and status are taken from the first row only, so rows with a
				// differing status abort the whole read.
				if (voucherLines.Any(l => l.Status != first.Status))
					throw new Exception("All lines from the same invoice needs to have the same status. It was not on " + voucherLines.Key.InvoiceNumber);

				// Invoices whose status matches no filter under EqualText are skipped silently.
				if (statusFilterList != null && !statusFilterList.Any(status => status.EqualText(first.Status)))
					continue;

				var invoiceLines = voucherLines.Select(ToInvoiceLines).ToArray();

				// Totals sum every row, and Sum over decimal? counts nulls as zero. For example,
				// row amounts 100,00 and 24,50 give Amount 124.50. CashInvoice is true only when
				// the paid date equals the invoice date, so an unpaid invoice is never a cash
				// invoice. Remainder is zero once paid, otherwise null.
				var voucher = new Voucher
				{
					NumberFormatted = voucherLines.Key.InvoiceNumber,
					Date = first.InvoiceDate,
					DateDue = first.DueDate,
					Debtor = new Debtor
					{
						Number = first.CustomerNumber,
						Name = first.CustomerName,
					},
					Lines = invoiceLines,
					CashInvoice = first.DatePaid == first.InvoiceDate,
					NetAmount = voucherLines.Sum(l => l.NetAmount),
					VatAmount = voucherLines.Sum(l => l.VatAmount),
					Amount = voucherLines.Sum(l => l.Amount),
					Remainder = first.DatePaid is { } datePaid ? decimal.Zero : null
				}
				.AddToPropertiesIfNotNullOrEmpty("PaymentDate", first.DatePaid?.ToInvariantCultureString(format: "s"))
				.AddToPropertiesIfNotNullOrEmpty("ReferenceNumber", voucherLines.Select(l => l.Reference).WhereNotNullOrWhiteSpace().TrySingleDistinct())
				.AddToProperties("Talenom.SalesLedgerStatus", first.Status);
				yield return voucher;
			}
		}

		/// <summary>
		/// Maps one row to an invoice line. The description becomes Text, while the product name
		/// goes into the line's properties only when it has a value.
		/// </summary>
		private static InvoiceLine ToInvoiceLines(TalenomSalesLedgerCsvLine line)
		{
			var invoiceLine = new InvoiceLine
			{
				ProductNumber = line.ProductNumber,
				Text = line.ProductDescription,
				NetUnitPrice = line.NetUnitPrice,
				NetAmount = line.NetAmount,
				VatAmount = line.VatAmount,
				Amount = line.Amount,
				Quantity = line.Quantity,
				Project = line.Project

			}.AddToPropertiesIfNotNullOrEmpty("Line.ProductName", line.ProductName);
			return invoiceLine;
		}

		/// <summary>
		/// Only the last stream is read and earlier ones are ignored. An empty sequence yields no
		/// vouchers, and null throws.
		/// </summary>
		public IEnumerable<IVoucher> Read([NotNull] IEnumerable<Stream> streams)
		{
			if (streams == null) throw new ArgumentNullException(nameof(streams));

			return streams.LastOrDefault()?.Let(Read) ?? Array.Empty<IVoucher>();
		}
	}
}
