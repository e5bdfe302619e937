/*
 * Reads open items from a semicolon-separated export into vouchers, keeping only lines whose first
 * field equals CustomerLedgerAccount. Debtors must be set before Read. Each debtor number is
 * looked up there, and an unknown number gets a new debtor with the translated unknown-debtor
 * name. VoucherKinds is optional. When it maps the line's kind code, the voucher's type and a
 * DiVoucherKind property come from that entry. Dates are yyyyMMdd, amounts use Norwegian number
 * format, and every voucher gets currency NOK.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.DiBusinessExchange
{
	[FileFormatType(FileFormatType.CommaSeparatedValues)]
	public class DiBusinessExchangeOpenTransactionsFileReader : IInvoiceFileReader
	{
		/// <summary>
		/// nb-NO uses a comma as decimal separator, so "1234,50" parses to 1234.50 and "1234.50"
		/// does not.
		/// </summary>
		private readonly CultureInfo _norwegian = new CultureInfo("nb-NO");

		public DiBusinessExchangeOpenTransactionsFileReader()
		{
			// Lines whose first field is any other ledger account are skipped without error.
			CustomerLedgerAccount = "1500";
		}

		public string CustomerLedgerAccount { get; set; }
		public IDictionary<string, IDebtor> Debtors { get; set; }
		public IDictionary<string, ICustomVoucherType> VoucherKinds { get; set; }

		public IEnumerable<IVoucher> Read(Stream stream)
		{
			// Only Debtors is checked here. A null VoucherKinds just means no kind is applied.
			if (Debtors == null)
				throw new Exception("Debtors must be set before reading transactions");

			string text;
			using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
			{
				text = reader.ReadToEnd();
			}

			var invoices = new List<IVoucher>();
			foreach (var line in text.Split('\n').Skip(1)
				.Select((l, i) => new CsvLine(i + 1, l.Trim(), ";", ';', "\"")).Where(l => !string.IsNullOrEmpty(l.GetText())))
			{
				try
				{
					if (line[0] == CustomerLedgerAccount)
					{
						var debtorNumber = line[1];
						var debtor = !Debtors.ContainsKey(debtorNumber)
										? new Debtor { Number = debtorNumber, Name = Library.Translation.Translations.UnknownDebtor }
										: Debtors[debtorNumber].AsDebtor();

						var voucherKindCode = line[2];
						// Amount must parse, while an empty Remainder becomes null. Single quotes
						// around the KID are trimmed.
						var invoice = new Voucher
						{
							Debtor = debtor,
							VoucherTypeCode = voucherKindCode,
							NumberFormatted = line[3],
							InvoiceNumber = line[4],
							Date = ParseDate(line[5]),
							DateDue = ParseDate(line[6]),
							Amount = ParseAmount(line[7]),
							Remainder = ParseAmountNullable(line[8]),
							Text = line[9],
							Kid = line[10].Trim('\''),
							Currency = "NOK",
						};

						var kind = VoucherKinds != null && VoucherKinds.ContainsKey(voucherKindCode) ? VoucherKinds[voucherKindCode] : null;
						if (kind != null)
						{
							invoice.Properties = invoice.Properties.AddOrCreate("DiVoucherKind", kind.Name);
							// A mapped kind with no voucher type is treated as a payment here.
							// With no mapped kind, VoucherType keeps the Voucher default.
							invoice.VoucherType = kind.VoucherType ?? VoucherType.Payment;
						}
						// Invoice-like vouchers without an invoice number take the formatted
						// voucher number. A payment whose invoice number equals its formatted
						// number (EqualText) gets no invoice number.
						if (string.IsNullOrEmpty(invoice.InvoiceNumber) && invoice.VoucherType.IsInvoiceOrUnspecified())
						{
							invoice.InvoiceNumber = invoice.NumberFormatted;
						}
						else if (invoice.VoucherType == VoucherType.Payment && invoice.InvoiceNumber.EqualText(invoice.NumberFormatted))
						{
							invoice.InvoiceNumber = null;
						}
						invoices.Add(invoice);
					}
				}
				catch (Exception e)
				{
					throw new Exception("Failed to read line " + line.LineNumber + Environment.NewLine + line, e);
				}
			}
			return invoices;
		}

		/// <summary>
		/// The text must be exactly eight digits in year, month, day order. An empty or differently
		/// shaped field throws FormatException, which the loop wraps with the line number.
		/// </summary>
		private DateTime ParseDate(string date)
		{
			return DateTime.ParseExact(date, "yyyyMMdd", _norwegian);
		}

		private decimal ParseAmount(string amount)
		{
			return decimal.Parse(amount, _norwegian);
		}

		private decimal? ParseAmountNullable(string amount)
		{
			if (string.IsNullOrEmpty(amount))
				return null;
			return decimal.Parse(amount, _norwegian);
		}
	}
}
