/*
 * Writes vouchers as semicolon-separated open entries in code page 1252, one line per voucher.
 * Each line holds the bank account, due date, description, number with text, a receivables or
 * payables counterpart code and the amount.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;

namespace Galsarix.Ics.FileFormats.ZenmetroFinsight
{
	public class ZenmetroFinsightOpenEntriesCsvFileWriter : IVoucherFileWriter
	{
		public bool IsSupplier { get; set; }

		public string? InstrumentCodeTrail { get; set; }

		public bool DebtorNameInDescription { get; set; }

		public string? DefaultBankAccountNumber { get; set; }

		public void Write(Stream stream, [NotNull] IEnumerable<IVoucher> vouchers)
		{
			if (vouchers == null) throw new System.ArgumentNullException(nameof(vouchers));
			var norwegian = new CultureInfo("nb-NO");

			using var writer = new StreamWriter(stream, Encoding.GetEncoding(1252));
            var columnWriter = new ColumnWriter(writer, ';');
			foreach (var voucher in vouchers)
			{
				// The bank account comes from the voucher property
				// ZenmetroFinsight.BankAccountNumber, then the voucher's own account, then
				// DefaultBankAccountNumber. If all are blank, the export stops with an exception.
				WriteColumn(columnWriter,
					voucher.Properties!.TryGet("ZenmetroFinsight.BankAccountNumber").GetValueOrDefault(
						voucher.BankAccountNumber.GetValueOrDefault(DefaultBankAccountNumber))
							.ThrowIfNullOrWhiteSpace(nameof(DefaultBankAccountNumber) + " must be specified when bank account is not set on all vouchers"));
				WriteColumn(columnWriter, voucher.DateDue.ToShortDateString(norwegian));
				WriteColumn(columnWriter, DebtorNameInDescription ? "[" + voucher.Debtor?.Name + "] - " + voucher.Text : voucher.Text);
				// Number and text are joined and cut to 200 characters.
				WriteColumn(columnWriter, (voucher.NumberFormatted + " " + voucher.Text).MaxLength(200));
				// Reskontrotype-nr + Motpart (e.g. AR-22027)
				WriteColumn(columnWriter, GetReskontroTypeString() + "-" + InstrumentCodeTrail.GetValueOrDefault(voucher.Debtor?.Name));
				// Invariant culture writes a dot as decimal separator, unlike the nb-NO amounts of
				// the Duett records.
				WriteColumn(columnWriter, voucher.Amount.ToString("0.00", CultureInfo.InvariantCulture));
				columnWriter.WriteLine();
			}
		}

		private string GetReskontroTypeString()
		{
			return IsSupplier ? "AP" : "AR";
		}

		protected static void WriteColumn(ColumnWriter writer, string? value)
		{
			writer.WriteColumn(value);
		}
	}
}
