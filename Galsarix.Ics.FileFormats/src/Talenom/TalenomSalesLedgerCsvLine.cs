/*
 * Typed view over one Talenom sales-ledger row. Each property reads and writes a fixed column, 0
 * to 23, of the base CsvLine by index. Dates use the dd.MM.yyyy pattern, and numbers are parsed
 * and written with Finnish culture, so a decimal comma is expected.
 */
using System;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Talenom
{
	public class TalenomSalesLedgerCsvLine : CsvLine
	{
		/// <summary>
		/// With Finnish culture, "12,50" reads as 12.50, and 12.5 writes back as "12,50".
		/// </summary>
		protected CultureInfo FinnishCultureInfo = CultureInfo.GetCultureInfo("fi-FI");

		public TalenomSalesLedgerCsvLine(int number, string line, string regexColumnDelimiter = @";", char columnDelimiter = ';', string qualifier = @"""")
			: base(number, line, regexColumnDelimiter, columnDelimiter, qualifier)
		{
		}

		public string? CompanyNumber
		{
			get => this[0];
			set => this[0] = value;
		}

		public string? CompanyName
		{
			get => this[1];
			set => this[1] = value;
		}

		public string? InvoiceNumber
		{
			get => this[2];
			set => this[2] = value;
		}

		public string? CustomerNumber
		{
			get => this[3];
			set => this[3] = value;
		}

		public string? CustomerName
		{
			get => this[4];
			set => this[4] = value;
		}

		/// <summary>
		/// This is the one required date: it uses the non-Try parser and returns a plain DateTime,
		/// unlike the nullable dates below.
		/// </summary>
		public DateTime InvoiceDate
		{
			get => this[5]!.ParseDateExact("dd.MM.yyyy");
			set => this[5] = value.ToInvariantCultureString("dd.MM.yyyy");
		}

		public DateTime? DueDate
		{
			// Optional dates go through TryParseDateExact, and setting null writes null into the
			// column.
			get => this[6]!.TryParseDateExact("dd.MM.yyyy");
			set => this[6] = value?.ToInvariantCultureString("dd.MM.yyyy");
		}

		public string? Status
		{
			get => this[7];
			set => this[7] = value;
		}

		public DateTime? FirstReminderDate
		{
			get => this[8]!.TryParseDateExact("dd.MM.yyyy");
			set => this[8] = value?.ToInvariantCultureString("dd.MM.yyyy");
		}

		public DateTime? CollectionDate
		{
			get => this[9]!.TryParseDateExact("dd.MM.yyyy");
			set => this[9] = value?.ToInvariantCultureString("dd.MM.yyyy");
		}

		public DateTime? DatePaid
		{
			get => this[10]!.TryParseDateExact("dd.MM.yyyy");
			set => this[10] = value?.ToInvariantCultureString("dd.MM.yyyy");
		}

		public string? ProductNumber
		{
			get => this[11];
			set => this[11] = value;
		}

		public string? ProductDescription
		{
			get => this[12];
			set => this[12] = value;
		}

		public string? ProductName
		{
			get => this[13];
			set => this[13] = value;
		}

		/// <summary>
		/// The setters write exactly two decimals, so 1.5 becomes "1,50" and 2.345 is rounded on
		/// write.
		/// </summary>
		public decimal? Quantity
		{
			get => this[14].ToDecimalNullable(FinnishCultureInfo);
			set => this[14] = value?.ToString("0.00", FinnishCultureInfo);
		}

		public decimal? NetUnitPrice
		{
			get => this[15].ToDecimalNullable(FinnishCultureInfo);
			set => this[15] = value?.ToString("0.00", FinnishCultureInfo);
		}

		public decimal? NetAmount
		{
			get => this[16].ToDecimalNullable(FinnishCultureInfo);
			set => this[16] = value?.ToString("0.00", FinnishCultureInfo);
		}

		public decimal? VatAmount
		{
			get => this[17].ToDecimalNullable(FinnishCultureInfo);
			set => this[17] = value?.ToString("0.00", FinnishCultureInfo);
		}

		/// <summary>
		/// Required amount: it is read with ToDecimal rather than the nullable variant, and the
		/// reader sums it directly into the voucher total.
		/// </summary>
		public decimal Amount
		{
			get => this[18]!.ToDecimal(FinnishCultureInfo);
			set => this[18] = value.ToString("0.00", FinnishCultureInfo);
		}

		public string? Reference
		{
			get => this[19];
			set => this[19] = value;
		}

		public string? Section
		{
			get => this[20];
			set => this[20] = value;
		}

		public string? Project
		{
			get => this[21];
			set => this[21] = value;
		}

		public string? Type
		{
			get => this[22];
			set => this[22] = value;
		}

		public string? Author
		{
			get => this[23];
			set => this[23] = value;
		}
	}
}
