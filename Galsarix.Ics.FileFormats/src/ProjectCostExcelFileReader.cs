/*
 * Turns an .xlsx sheet of project cost rows into balanced general vouchers. Read skips to the data
 * start, optionally reads a header row to fill in any column indexes not already set, then checks
 * the required settings. Each data row becomes a debit line on DebitAccountNumber carrying the
 * project and department, plus a contra line on CreditAccountNumber. The lines are then grouped by
 * date into vouchers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

using ExcelDataReader;

using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats
{
	[FileFormatType(FileFormatType.Excel)]
	public class ProjectCostExcelFileReader : ExcelDataReaderGenericExcelFileReaderBase, IInvoiceFileReader
	{
		public ProjectCostExcelFileReader(AddressExtractor addressExtractor) : base(addressExtractor)
		{
		}

		/// <summary>
		/// Column indexes left null are looked up from the header row by ReadHeaders; DateColumn
		/// and AmountColumn must end up set.
		/// </summary>
		public int? ProjectCodeColumn { get; set; }

		public int? DepartmentCodeColumn { get; set; }

		public int? AmountColumn { get; set; }

		public int? DateColumn { get; set; }

		public int? DescriptionColumn { get; set; }

		/// <summary>
		/// When true, the sheet's last row is treated as a footer and not read.
		/// </summary>
		public bool HasFooter { get; set; }

		/// <summary>
		/// Compared, ignoring case, with the start of the first column only.
		/// </summary>
		public string SkipRowsStartingWith { get; set; }

		public string DebitAccountNumber { get; set; }

		public string CreditAccountNumber { get; set; }
		
		[Description("Department code to be set on all credit transactions")]
		public string CreditDepartmentCode { get; set; }

		public string CurrencyCode { get; set; }

		#region Implementation of IInvoiceFileReader
		/// <summary>
		/// Only fills columns that are still null, so indexes set beforehand win over header
		/// matches.
		/// </summary>
		public void ReadHeaders(IExcelDataReader reader)
		{
			if (!ProjectCodeColumn.HasValue)
			{
				ProjectCodeColumn = GetColumnIndex(reader, true, "Project Nu", "Prosjekt nu", "Prosjektnu", "Projekt nu", "Projektnu", "Projectnu", Translations.ProjectCode);
			}
			if (!DateColumn.HasValue)
			{
				DateColumn = GetColumnIndex(reader, false, "Dato", "Date", Translations.Date, Translations.InvoiceDate, Translations.VoucherDate);
			}
			if (!AmountColumn.HasValue)
			{
				AmountColumn = GetColumnIndex(reader, false, "Beløp", "Amount", Translations.Amount, Translations.SumGrossAmount);
			}
			if (!DepartmentCodeColumn.HasValue)
			{
				DepartmentCodeColumn = GetColumnIndex(reader, true, "Avdelingsnr", "Avdelingsnu", Translations.DepartmentCode);
			}
		}

		public IEnumerable<IVoucher> Read(Stream stream)
		{
			List<LedgerTransaction> transactions = new List<LedgerTransaction>();
			// CreateOpenXmlReader reads only the OpenXml (.xlsx) format.
			using (var reader = ExcelReaderFactory.CreateOpenXmlReader(stream, new ExcelReaderConfiguration { FallbackEncoding = Encoding.Default }))
			{
				// rowIndex is the index of the last row read, -1 before any. With StartRowIndex 3
				// and headers, the loop reads rows 0 and 1, the header step reads row 2, and data
				// starts at row 3; the index test comes before Read, so no extra row is consumed.
				var rowIndex = -1;
				// Skips rows before the data start, leaving room for the header row.
				while (rowIndex < this.StartRowIndex - Convert.ToInt16(this.HasHeaders) - 1 && reader.Read())
				{
					rowIndex++;
				}

				if (this.HasHeaders == true)
				{
					rowIndex++;
					reader.Read();
					ReadHeaders(reader);
				}

				// Checked only after the header step, since ReadHeaders may have filled the date
				// and amount columns.
				if (this.DateColumn == null)
				{
					throw new ArgumentNullException(nameof(this.DateColumn));
				}
				if (this.AmountColumn == null)
				{
					throw new ArgumentNullException(nameof(this.AmountColumn));
				}
				if (this.DebitAccountNumber.IsNullOrEmpty())
				{
					throw new ArgumentNullException(nameof(this.DebitAccountNumber));
				}
				if (this.CreditAccountNumber.IsNullOrEmpty())
				{
					throw new ArgumentNullException(nameof(this.CreditAccountNumber));
				}
				if (this.CurrencyCode.IsNullOrEmpty())
				{
					throw new ArgumentNullException(nameof(this.CurrencyCode));
				}

				// Stops at a million rows even if the sheet goes on. With HasFooter the sheet's last
				// row is the footer and is not read.
				while (reader.Read() && rowIndex < 1000000 && !(this.HasFooter && rowIndex + 1 == reader.RowCount - 1))
				{
					rowIndex++;
					try
					{
						var cells = reader.GetCells().ToArray();

						// A row skipped here still counts in rowIndex, so error row numbers keep
						// matching the sheet.
						if (this.SkipRowsStartingWith != null && (reader.GetString((int?)0)?.ToLower().StartsWith(this.SkipRowsStartingWith.ToLower()) ?? false))
						{
							continue;
						}

						if (cells.All(c => c.Item2.IsNullOrWhiteSpace()))
						{
							// Empty row
							continue;
						}

						// A blank amount cell gives a zero amount rather than an error.
						var amount = reader.GetDecimal(AmountColumn) ?? decimal.Zero;
						var date = reader.GetDateTime(this.DateColumn.Value);
						// The voucher number is the date as yyyyMMdd, so all rows on the same day
						// end up in one voucher.
						var number = date.ToString("yyyyMMdd");
						// Without a description column the text falls back to "Prosjekttimer" plus
						// the month name in the current culture.
						var text = reader.GetString(this.DescriptionColumn).GetValueOrDefault("Prosjekttimer".AppendWord(date.ToString("MMMM")));
						var transaction = new LedgerTransaction
						{
							Text = text,
							ProjectCode = reader.GetString(this.ProjectCodeColumn),
							DepartmentCode = reader.GetString(this.DepartmentCodeColumn),
							AccountNumber = this.DebitAccountNumber,
							Date = date,
							VoucherNumber = number,
							LedgerType = LedgerType.Customer,
							Currency = this.CurrencyCode
						};
						transaction.SetAmount(amount);
						var contraTransaction = new LedgerTransaction
						{
							Text = text,
							AccountNumber = this.CreditAccountNumber,
							Date = date,
							VoucherNumber = number,
							LedgerType = LedgerType.Customer,
							Currency = this.CurrencyCode,
							DepartmentCode = this.CreditDepartmentCode
						};
						contraTransaction.SetContraAmount(amount);

						transactions.Add(transaction);
						transactions.Add(contraTransaction);
					}
					catch (Exception ex)
					{
						// Reported one-based, so sheet row index 4 shows as row 5.
						throw new Exception("Failed to read invoices at row " + (rowIndex + 1), ex);
					}
				}
				// The grouping is deferred but runs over the already filled list, so disposing the
				// reader when the using block ends does not affect it.
				var result = transactions.GroupBy(t => new { t.Date, Number = t.VoucherNumber })
					.Select(tg => new Voucher
					{
						NumberFormatted = tg.Key.Number,
						Date = tg.Key.Date,
						VoucherType = VoucherType.General,
						LedgerTransactions = tg.ToArray()
					});
				return result;
			}
		}
		#endregion Implementation of IInvoiceFileReader
	}
}
