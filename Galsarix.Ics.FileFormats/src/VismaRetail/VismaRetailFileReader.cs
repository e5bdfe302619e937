/*
 * Parses a fixed-width, code page 1252 text stream into vouchers in one pass over its lines. Each
 * non-blank line's record type picks a branch. A first header opens a voucher with debtor data,
 * and a second header fills in its number, dates and amounts. Line records collect into a list,
 * and a footer checks the totals and closes the voucher. The open voucher and its line list are
 * the only state carried between lines, so each invoice must arrive as header 1, header 2, lines,
 * then footer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats.VismaRetail
{
	[FileFormatType(FileFormatType.FixedFieldLength)]
	public class VismaRetailFileReader : IInvoiceFileReader
	{
		public IEnumerable<IVoucher> Read(Stream stream)
		{
			using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
			{
				string line;
				var vouchers = new List<Voucher>();

				Voucher voucher = null;
				List<InvoiceLine> lines = null;

				while ((line = reader.ReadLine()) != null)
				{
					if (line.IsNullOrWhiteSpace())
						continue;

					try
					{
						// The record type is the single character at zero-based index 40. A line
						// shorter than 41 characters throws and is wrapped below, and a type with
						// no case in this switch is skipped.
						var recordType = (VismaRetailRecordType)line.Substring(40, 1).ToInt32();
						switch (recordType)
						{
							case VismaRetailRecordType.InvoiceHeader1:
								// A first header arriving while a voucher is still open means that
								// invoice was never closed by a footer.
								if (voucher != null)
									throw new InvalidOperationException("Invoice " + voucher.NumberFormatted + " has no footer");

								var head1 = new VismaRetailInvoiceHeadRecord1(line);

								voucher = new Voucher
								{
									Debtor = new Debtor
									{
										Number = head1.DebtorNumber.TrimStart('0'),
										Address = new Address { Address1 = head1.Address1, Address2 = head1.Address2, City = head1.City, ZipCode = head1.ZipCode },
										Name = head1.DebtorName
									}
								};

								break;
							case VismaRetailRecordType.InvoiceHeader2:
								if (voucher == null)
									throw new InvalidOperationException("Unexpected " + recordType + " record with no current invoice. Header 1 is needed to get debtor information.");

								var head2 = new VismaRetailInvoiceHeadRecord2(line);

								// This is an exact string match. The header 1 number has its
								// leading zeros stripped (00042 becomes 42), so this value must
								// arrive in that same form.
								if (voucher.Debtor.Number != head2.DebtorNumber)
									throw new Exception("Debtor number on " + recordType + " (" + head2.DebtorNumber + ") was different from debtor number on current invoice (" + voucher.Debtor.Number + ")");

								voucher.NumberFormatted = head2.InvoiceNumber.TrimStart('0');
								voucher.Date = head2.InvoiceDate;
								voucher.DateDue = head2.DueDate;
								voucher.Currency = head2.Currency;
								voucher.NetAmount = head2.NetAmount;
								voucher.VatAmount = head2.VatAmount;
								voucher.Amount = head2.Amount;
								voucher.Kid = head2.Kid;
								break;
							case VismaRetailRecordType.InvoiceLine:
								if (voucher == null)
									throw new InvalidOperationException("Unexpected " + recordType + " record with no current invoice");

								if (lines == null)
									lines = new List<InvoiceLine>();

								var line3 = new VismaRetailInvoiceLineRecord(line);

								if (voucher.Debtor.Number != line3.DebtorNumber)
									throw new Exception("Debtor number on " + recordType + " (" + line3.DebtorNumber + ") was different from debtor number on current invoice (" + voucher.Debtor.Number + ")");

								// The comparison is against the header 2 number after its zeros
								// were stripped, so a line record read before header 2 meets a
								// null number here.
								if (voucher.NumberFormatted != line3.InvoiceNumber)
									throw new Exception("Invoice number on " + recordType + " (" + line3.InvoiceNumber + ") was different from invoice number on current invoice (" + voucher.NumberFormatted + ")");

								var invoiceLine = new InvoiceLine();
								invoiceLine.ProductNumber = line3.ProductNumber;
								invoiceLine.Text = line3.Text;
								invoiceLine.NetAmount = line3.NetAmount;
								invoiceLine.Quantity = line3.Quantity;

								// A line that has only a product number uses it as its text and
								// clears the product number.
								if (string.IsNullOrEmpty(invoiceLine.Text) && !string.IsNullOrEmpty(invoiceLine.ProductNumber))
								{
									invoiceLine.Text = invoiceLine.ProductNumber;
									invoiceLine.ProductNumber = null;
								}

								lines.Add(invoiceLine);
								break;
							case VismaRetailRecordType.InvoiceFooter:
								if (voucher == null)
									throw new InvalidOperationException("Unexpected " + recordType + " record with no current invoice");

								// Clearing both afterwards lets the next first header start a new
								// invoice.
								vouchers.Add(Invoice(voucher, lines));

								voucher = null;
								lines = null;

								break;
						}
					}
					catch (Exception ex)
					{
						// Every failure inside the loop, including the ordering errors above, is
						// rethrown with the offending line's text attached.
						throw new Exception("Failed to parse the following line" + Environment.NewLine + line, ex);
					}
				}

				// This check runs after the loop, so its error carries no line text.
				if (voucher != null)
					throw new InvalidOperationException("Unexpected end of file without invoice footer for invoice " + voucher.NumberFormatted);

				return vouchers.Cast<IVoucher>();
			}
		}

		/// <summary>
		/// Attaches the lines only when at least one line record arrived. It then requires Amount
		/// to equal net plus VAT, with missing parts counted as zero: net 100 and VAT 25 need an
		/// amount of 125, and net 100 with no VAT needs 100.
		/// </summary>
		private static Voucher Invoice(Voucher voucher, IEnumerable<InvoiceLine> lines)
		{
			if (lines != null)
				voucher.Lines = lines.ToArray();

			if (voucher.Amount != voucher.NetAmount.GetValueOrDefault() + voucher.VatAmount.GetValueOrDefault())
				throw new Exception("Amount does not match Net+Vat for invoice " + voucher.NumberFormatted);

			return voucher;
		}
	}
}
