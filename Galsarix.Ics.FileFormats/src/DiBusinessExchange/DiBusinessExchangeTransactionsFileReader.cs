/*
 * Reads payment vouchers from a semicolon-separated transaction export, and refuses to run unless
 * ReadPayments is true. Each line's kind code in field 3 is looked up in VoucherKinds. Only kinds
 * whose type is Payment produce a voucher; all other lines are skipped silently. Debtors must be
 * set, and unknown debtor numbers get a new debtor with the translated unknown-debtor name. Dates
 * are yyyyMMdd and amounts use Norwegian number format.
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
	public class DiBusinessExchangeTransactionsFileReader : IInvoiceFileReader
	{
		private readonly CultureInfo _norwegian = new CultureInfo("nb-NO");

		public bool ReadPayments { get; set; }
		public IDictionary<string, ICustomVoucherType> VoucherKinds { get; set; }
		public IDictionary<string, IDebtor> Debtors { get; set; }

		public IEnumerable<IVoucher> Read(Stream stream)
		{
			if (!ReadPayments)
				throw new Exception("This is only used for reading payments");

			string text;
			using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
			{
				text = reader.ReadToEnd();
			}

			var payments = new List<IVoucher>();
			foreach (var line in text.Split('\n').Skip(1)
				.Select((l, i) => new CsvLine(i + 1, l.Trim(), ";", ';', "\""))
				.Where(l => !string.IsNullOrEmpty(l.GetText()))
				)
			{
				try
				{
					var kindCode = line[3];
					// With VoucherKinds null or no matching code, no line qualifies and an empty
					// list is returned. A kind whose type is null is also skipped.
					var kind = VoucherKinds != null && VoucherKinds.ContainsKey(kindCode) ? VoucherKinds[kindCode] : null;
					if (kind != null && kind.VoucherType == VoucherType.Payment)
					{
						var debtorNumber = line[1];
						var debtor = !Debtors.ContainsKey(debtorNumber)
										? new Debtor { Number = debtorNumber, Name = Library.Translation.Translations.UnknownDebtor }
										: Debtors[debtorNumber].AsDebtor();
						var numberFormatted = line[4];
						var invoiceNumber = line[12];
						var lineText = line[7];
						// When field 12 repeats the formatted voucher number, the invoice number
						// comes instead from the text field. That text is stripped of quotes,
						// spaces and commas and passed through IfNumber.
						if (invoiceNumber.EqualText(numberFormatted))
							invoiceNumber = lineText != null ? lineText.Trim('\'', ' ', ',').IfNumber() : null;

						// The due date comes from field 30 and, unlike the open-items reader, must
						// always parse, so an empty field fails the line.
						var invoice = new Voucher
						{
							VoucherType = VoucherType.Payment,
							NumberFormatted = numberFormatted,
							Date = ParseDate(line[5]),
							Amount = ParseAmount(line[6]),
							Text = lineText,
							InvoiceNumber = invoiceNumber,
							DateDue = ParseDate(line[30]),
							Debtor = debtor,
						};
						payments.Add(invoice);
					}
				}
				catch (Exception e)
				{
					throw new Exception("Failed to read line " + line.LineNumber + Environment.NewLine + line, e);
				}
			}
			return payments;
		}

		private DateTime ParseDate(string date)
		{
			return DateTime.ParseExact(date, "yyyyMMdd", _norwegian);
		}

		private decimal ParseAmount(string amount)
		{
			return decimal.Parse(amount, _norwegian);
		}
	}
}
