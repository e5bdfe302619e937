/*
 * Exports vouchers to an Excel 2007 workbook with one sheet: a bold header row, then one row per
 * voucher. Write first scans every voucher to decide which optional columns appear, then writes
 * the headers and each data row in the same conditional order. A running column index is used for
 * both: j for the header and i for each row. The two sequences must stay in step, or every later
 * cell shifts under the wrong header. GetText builds the text of each invoice line for the lines
 * column, and Round fixes amounts to two decimals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats
{
	public class ExcelInvoiceFileWriter : IVoucherFileWriter
	{
		/// <summary>
		/// Comma-separated list of property keys to export. The list is split on commas with no
		/// trimming, and keys must match exactly. When it is null, no property columns are written.
		/// </summary>
		public string Properties { get; set; }
		/// <summary>
		/// Adds the invoice lines column, but only if at least one voucher also has lines.
		/// </summary>
		public bool WriteInvoiceLines { get; set; }
		/// <summary>
		/// When null, the VAT column appears only if some voucher has a VAT amount. True or false
		/// forces it on or off.
		/// </summary>
		public bool? ShowVatAmount { get; set; }
		public bool? ShowNetAmount { get; set; }
		/// <summary>
		/// Puts SourceEntryId in the first column when set.
		/// </summary>
		public bool ShowSourceEntryId { get; set; }

		public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
		{
			if (vouchers == null)
			{
				throw new ArgumentNullException("vouchers");
			}

			var invoices = vouchers.ToReadOnlyCollection();
			// Keeps only keys that are listed in Properties and present on some voucher.
			// Duplicates are removed and the keys are sorted, so property columns come last in a
			// stable order.
			var propertyKeys = invoices.Where(v => v.Properties != null).SelectMany(p => p.Properties.Where(q => this.Properties != null && this.Properties.Split(',').Contains(q.Key)).Select(q => q.Key)).Distinct().OrderBy(key => key).ToArray();

			var hasDueDate = invoices.Any(v => v.DateDue != null);
			var hasType = invoices.Any(v => v.VoucherType != 0);
			// The invoice number column appears only when some invoice number differs from its
			// formatted voucher number. If the two are equal, a separate column would repeat the
			// same data.
			var hasInvoiceNumber = invoices.Any(p => !string.IsNullOrEmpty(p.InvoiceNumber) && p.InvoiceNumber != p.NumberFormatted);
			// Because the first condition is negated, the number column always appears when there
			// is no separate invoice number column. This guarantees at least one identifying
			// number column.
			var hasNumber = !hasInvoiceNumber || invoices.Any(v => !v.NumberFormatted.IsNullOrDefault("0", StringComparison.Ordinal));
			// An explicit ShowNetAmount value overrides the data check, and null falls back to it.
			var hasNet = this.ShowNetAmount ?? invoices.Any(v => v.NetAmount != null);
			var hasVat = this.ShowVatAmount ?? invoices.Any(v => v.VatAmount != null);
			var hasKid = invoices.Any(p => !string.IsNullOrEmpty(p.Kid));
			var hasText = invoices.Any(p => !string.IsNullOrEmpty(p.Text));
			var hasDebtorNumber = invoices.Any(p => !string.IsNullOrEmpty(p.Debtor?.Number));
			// The address, address 2 and country flags are ANDed with hasDebtorNumber because
			// their columns are written only inside the debtor block.
			var hasDebtorAddress = hasDebtorNumber && invoices.Any(v => !(v.Debtor?.Address).IsNullOrEmpty(true));
			var hasDebtorAddress2 = hasDebtorNumber && invoices.Any(p => !string.IsNullOrEmpty(p.Debtor?.Address?.Address2));
			var hasDebtorCountry = hasDebtorNumber && invoices.Any(p => p.Debtor?.Address != null && (!string.IsNullOrEmpty(p.Debtor.Address.Country) || !string.IsNullOrEmpty(p.Debtor.Address.CountryCode)));
			var hasLanguage = invoices.Any(v => !v.LanguageCode.IsNullOrEmpty());
			var hasDebtorReference = invoices.Any(v => !v.DebtorReference.IsNullOrEmpty());
			var hasPaymentMethod = invoices.Any(v => !string.IsNullOrEmpty(v.PaymentMethodCode) || !string.IsNullOrEmpty(v.PaymentMethod));
			var hasCashInvoice = invoices.Any(v => v.CashInvoice != null);
			var hasNoMonitoringInvoice = invoices.Any(v => v.NoMonitoring.GetValueOrDefault());
			var hasNoMonitoringDebtor = invoices.Any(v => v.Debtor.TryGet(d => d.NoMonitoring).GetValueOrDefault());
			var hasRemainder = invoices.Any(v => v.Remainder != null);
			var hasInvoiceLines = this.WriteInvoiceLines && invoices.Any(v => !v.Lines.IsNullOrEmpty());
			var hasOrgNumber = invoices.Any(v => !string.IsNullOrEmpty(v.Debtor?.OrganisationNumber));
			var hasEmail = invoices.Any(v => !string.IsNullOrEmpty(v.Debtor?.Email));
			var hasPhone = invoices.Any(v => !string.IsNullOrEmpty(v.Debtor?.Phone));
			var hasCellPhone = invoices.Any(v => !string.IsNullOrEmpty(v.Debtor?.CellPhone));
			var hasDepartmentCode = invoices.Any(v => !v.DepartmentCode.IsNullOrEmpty());
			var hasDepartment = invoices.Any(v => !v.Department.IsNullOrEmpty());
			var hasProjectCode = invoices.Any(v => !v.ProjectCode.IsNullOrEmpty());
			var hasProject = invoices.Any(v => !v.ProjectName.IsNullOrEmpty());
			var hasSalesPerson = invoices.Any(v => !v.SalesPerson.IsNullOrEmpty());
			var hasCustomerGroup = invoices.Any(v => !v.Debtor?.CustomerGroup.IsNullOrEmpty() ?? false);

			var workbook = new Workbook(WorkbookFormat.Excel2007);
			var worksheet = workbook.Worksheets.Add(Translations.Invoices);
			// Widths are in 1/256 of a character width. So 3072 is 12 characters, 5120 is 20 and
			// 7680 is 30.
			worksheet.DefaultColumnWidth = 3072;
			var firstrow = worksheet.Rows[0].Cells;


			// Starts at -1 so that the first ++j writes column 0. After the header is built, j is
			// the index of the last column.
			int j = -1;
			if (this.ShowSourceEntryId)
			{
				firstrow[++j].Value = "ID";
			}

			if (hasType)
			{
				firstrow[++j].Value = Translations.VoucherType;
			}
			firstrow[++j].Value = Translations.Date;
			if (hasDueDate)
			{
				firstrow[++j].Value = Translations.DueDate;
			}
			if (hasNumber)
			{
				firstrow[++j].Value = Translations.VoucherNumber;
				worksheet.Columns[j].Width = 3584;
			}
			if (hasInvoiceNumber)
			{
				firstrow[++j].Value = Translations.InvoiceNumber;
			}
			firstrow[++j].Value = Translations.Currency;
			if (hasNet)
			{
				firstrow[++j].Value = Translations.Net;
			}
			if (hasVat)
			{
				firstrow[++j].Value = Translations.Vat;
			}
			firstrow[++j].Value = Translations.Amount;
			if (hasRemainder)
			{
				firstrow[++j].Value = Translations.Remainder;
			}
			if (hasKid)
			{
				firstrow[++j].Value = Translations.KID;
			}
			if (hasText)
			{
				firstrow[++j].Value = Translations.Description;
				worksheet.Columns[j].Width = 5120;
			}
			if (hasDebtorNumber)
			{
				firstrow[++j].Value = Translations.CustomerNumber;
				firstrow[++j].Value = Translations.Name;
				worksheet.Columns[j].Width = 5120;
				if (hasDebtorAddress)
				{
					// Gets the " 1" suffix only when an "Address 2" column follows. Adding null to
					// a string adds nothing.
					firstrow[++j].Value = Translations.Address + (hasDebtorAddress2 ? " 1" : null);
					worksheet.Columns[j].Width = 5120;
					if (hasDebtorAddress2)
					{
						firstrow[++j].Value = Translations.Address + " 2";
						worksheet.Columns[j].Width = 5120;
					}
					firstrow[++j].Value = Translations.PostalCode;
					firstrow[++j].Value = Translations.PostalCity;
					worksheet.Columns[j].Width = 5120;
					if (hasDebtorCountry)
					{
						firstrow[++j].Value = Translations.Country;
						worksheet.Columns[j].Width = 5120;
					}
				}
				if (hasOrgNumber)
				{
					firstrow[++j].Value = Translations.OrganisationNumber;
				}
				if (hasEmail)
				{
					firstrow[++j].Value = Translations.Email;
					worksheet.Columns[j].Width = 7680;
				}
				if (hasPhone)
				{
					firstrow[++j].Value = Translations.Phone;
				}
				if (hasCellPhone)
				{
					firstrow[++j].Value = Translations.Cellphone;
				}
				if (hasCustomerGroup)
				{
					firstrow[++j].Value = Translations.CustomerGroup;
				}
			}
			if (hasLanguage)
			{
				firstrow[++j].Value = Translations.LanguageCode;
			}
			if (hasDebtorReference)
			{
				firstrow[++j].Value = Translations.DebtorReference;
			}
			if (hasPaymentMethod)
			{
				firstrow[++j].Value = Translations.Payment;
			}
			if (hasCashInvoice)
			{
				firstrow[++j].Value = Translations.CashInvoice;
				worksheet.Columns[j].Width = 3840;
			}
			if (hasNoMonitoringInvoice)
			{
				firstrow[++j].Value = Translations.NoMonitoring + " (" + Translations.Invoice + ")";
				worksheet.Columns[j].Width = 6400;
			}
			if (hasNoMonitoringDebtor)
			{
				firstrow[++j].Value = Translations.NoMonitoring + " (" + Translations.Debtor + ")";
				worksheet.Columns[j].Width = 6400;
			}
			if (hasProjectCode)
			{
				firstrow[++j].Value = Translations.ProjectCode;
			}
			if (hasProject)
			{
				firstrow[++j].Value = Translations.Project;
			}
			if (hasDepartmentCode)
			{
				firstrow[++j].Value = Translations.DepartmentCode;
			}
			if (hasDepartment)
			{
				firstrow[++j].Value = Translations.Department;
			}
			if (hasSalesPerson)
			{
				firstrow[++j].Value = Translations.SalesPerson;
			}
			if (hasInvoiceLines)
			{
				firstrow[++j].Value = Translations.InvoiceLines;
			}
			foreach (var key in propertyKeys)
			{
				firstrow.SetValue(++j, key);
			}

			// The loop is inclusive because j is the last used index, not a count.
			for (int i = 0; i <= j; i++)
			{
				firstrow[i].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;

				firstrow[i].CellFormat.BottomBorderColorInfo = Color.Black;
				firstrow[i].CellFormat.BottomBorderStyle = CellBorderLineStyle.Thick;
			}

			// RowIndex is offset by one because row 0 holds the headers.
			foreach (var item in invoices.Select((p, index) => new { Voucher = p, RowIndex = index + 1 }))
			{
				var invoice = item.Voucher;
				var row = worksheet.Rows[item.RowIndex].Cells;

				// Each row restarts at -1 and must follow exactly the same branch order as the
				// header code above.
				int i = -1;
				if (this.ShowSourceEntryId)
				{
					row[++i].Value = invoice.SourceEntryId;
				}
				if (hasType)
				{
					row[++i].Value = invoice.VoucherType.Translate();
				}

				row[++i].Value = invoice.Date.Date;
				if (hasDueDate)
				{
					if (invoice.DateDue != null)
					{
						row[++i].Value = invoice.DateDue.Value.Date;
					}
					else
					{
						// Writes an empty cell so that the following columns keep their positions.
						row[++i].Value = null;
					}
				}
				if (hasNumber)
				{
					row[++i].Value = invoice.NumberFormatted;
				}
				if (hasInvoiceNumber)
				{
					row[++i].Value = invoice.InvoiceNumber;
				}
				row[++i].Value = invoice.Currency;
				if (hasNet)
				{
					row[++i].Value = Round(invoice.NetAmount);
				}
				if (hasVat)
				{
					row[++i].Value = Round(invoice.VatAmount);
				}
				row[++i].Value = Round(invoice.Amount);
				if (hasRemainder)
				{
					row[++i].Value = Round(invoice.GetRemainder());
				}
				if (hasKid)
				{
					row[++i].Value = invoice.Kid;
				}
				if (hasText)
				{
					row[++i].Value = invoice.Text;
				}
				// Mirrors the nested debtor block of the header. A voucher without a debtor still
				// fills every debtor column, with empty values.
				if (hasDebtorNumber)
				{
					row[++i].Value = invoice.Debtor.TryGet(d => d.Number);
					row[++i].Value = invoice.Debtor.TryGet(d => d.Name);
					if (hasDebtorAddress)
					{
						row[++i].Value = invoice.Debtor?.Address?.Address1;
						if (hasDebtorAddress2)
						{
							row[++i].Value = invoice.Debtor?.Address?.Address2;
						}
						row[++i].Value = invoice.Debtor?.Address?.ZipCode;
						row[++i].Value = invoice.Debtor?.Address?.City;
						if (hasDebtorCountry)
						{
							// Writes Country, passing the upper-cased CountryCode as the fallback
							// value.
							row[++i].Value = invoice.Debtor?.Address?.Country.GetValueOrDefault(invoice.Debtor?.Address?.CountryCode?.ToUpper());
						}
					}
					if (hasOrgNumber)
					{
						row[++i].Value = invoice.Debtor?.OrganisationNumber;
					}
					if (hasEmail)
					{
						row[++i].Value = invoice.Debtor.TryGet(d => d.Email);
					}
					if (hasPhone)
					{
						row[++i].Value = invoice.Debtor?.Phone;
					}
					if (hasCellPhone)
					{
						row[++i].Value = invoice.Debtor?.CellPhone;
					}
					if (hasCustomerGroup)
					{
						row[++i].Value = invoice.Debtor?.CustomerGroup;
					}
				}
				if (hasLanguage)
				{
					row[++i].Value = invoice.LanguageCode;
				}
				if (hasDebtorReference)
				{
					row[++i].Value = invoice.DebtorReference;
				}
				if (hasPaymentMethod)
				{
					// Produces the method name, with the code in parentheses when both are set;
					// for example "Card" and "CC" give "Card (CC)". When only a code is set, the
					// cell gets an empty string.
					string payment = "";
					if (!string.IsNullOrEmpty(invoice.PaymentMethod))
					{
						if (!string.IsNullOrEmpty(invoice.PaymentMethodCode))
						{
							payment = invoice.PaymentMethod + " (" + invoice.PaymentMethodCode + ")";
						}
						else
						{
							payment = invoice.PaymentMethod;
						}
					}
					row[++i].Value = payment;
				}
				if (hasCashInvoice)
				{
					row[++i].Value = invoice.CashInvoice.YesNo();
				}

				if (hasNoMonitoringInvoice)
				{
					row[++i].Value = invoice.NoMonitoring.YesNo();
				}
				if (hasNoMonitoringDebtor)
				{
					row[++i].Value = invoice.Debtor?.NoMonitoring.YesNo();
				}
				if (hasProjectCode)
				{
					row[++i].Value = invoice.ProjectCode;
				}
				if (hasProject)
				{
					row[++i].Value = invoice.ProjectName;
				}
				if (hasDepartmentCode)
				{
					row[++i].Value = invoice.DepartmentCode;
				}
				if (hasDepartment)
				{
					row[++i].Value = invoice.Department;
				}
				if (hasSalesPerson)
				{
					row[++i].Value = invoice.SalesPerson;
				}
				if (hasInvoiceLines)
				{
					// Joins each line's text with ", " and passes the result through MaxLength
					// with 32767, Excel's per-cell character limit.
					row[++i].Value = invoice.Lines.TryGet(l => string.Join(", ", l.Select(GetText))).MaxLength(32767);
				}

				foreach (var key in propertyKeys)
				{
					// Stored "True" and "False" strings become the translated Yes/No. Any other
					// value is written as it is.
					string value = invoice.Properties.TryGet(key);
					if (value == "True")
					{
						row.SetValue(++i, Translations.Yes);
					}
					else if (value == "False")
					{
						row.SetValue(++i, Translations.No);
					}
					else
					{
						row.SetValue(++i, value);
					}
				}
			}
 
			// Serializes the finished workbook into the caller's stream. Nothing is written to the
			// stream before this point.
			workbook.Save(stream);
		}

		/// <summary>
		/// Returns null for a null line; string.Join then treats that entry as empty.
		/// </summary>
		private static string GetText(IInvoiceLine line)
		{
			if (line == null)
			{
				return null;
			}

			var sb = new StringBuilder();
			if (line.Quantity != null)
			{
				if (line.Quantity.Value != 0)
				{
					// The quantity prefix is skipped for zero and for a bare 1 without a unit
					// code. For example, 1 with no unit gives just the text, while 2 with unit
					// "pcs" gives "2 pcs ".
					if (line.Quantity.Value != 1 || !string.IsNullOrEmpty(line.UnitCode))
					{
						// Whole quantities print without decimals, for example 3.00 becomes "3".
						// Convert.ToInt32 throws OverflowException for quantities beyond the int
						// range.
						if (line.Quantity.Value == Convert.ToInt32(line.Quantity.Value))
						{
							sb.Append(Convert.ToInt32(line.Quantity.Value));
						}
						else
						{
							sb.Append(line.Quantity.Value.ToAmountString());
						}
						// Uses "x" as the unit when UnitCode is empty, giving strings like "2 x
						// Widget".
						sb.Append(" " + line.UnitCode.GetValueOrDefault("x") + " ");
					}
				}
			}
			if (!line.ProductNumber.IsNullOrEmpty())
			{
				sb.Append(line.ProductNumber + " ");
			}
			if (!line.Text.IsNullOrEmpty())
			{
				sb.Append(line.Text);
			}
			// Trim removes the trailing space left when a quantity or product number has no text
			// after it.
			return sb.ToString().Trim();
		}

		private static decimal? Round(decimal? amount)
		{
			if (amount == null)
			{
				return null;
			}
			// Rounds midpoints away from zero, so 2.345 becomes 2.35 rather than the banker's
			// 2.34. A null amount stays null and leaves the cell empty.
			return Math.Round(amount.Value, 2, MidpointRounding.AwayFromZero);
		}
	}
}
