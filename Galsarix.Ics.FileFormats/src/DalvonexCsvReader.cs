/*
 * Turns a comma-separated export into vouchers. The stream is read whole as UTF-8 and split into
 * data lines after the header. Each remaining line is mapped by fixed column positions into a
 * Voucher with a nested Debtor and Address. All vouchers are built before Read returns, and the
 * first line that fails stops the whole read and reports its line number.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats
{
	[FileFormatType(FileFormatType.CommaSeparatedValues)]
	public class DalvonexCsvReader : IInvoiceFileReader
	{
		const int StartRowIndex = 1;
		const int VoucherNumberColumn = 0;
		const int VoucherTypeColumn = 1;
		const int KidColumn = 2;
		const int CustomerNumberColumn = 3;
		const int CustomerNameColumn = 4;
		const int CustomerEmailColumn = 5;
		const int OrganisationNumberColumn = 6;
		const int InvoiceDateColumn = 7;
		const int CurrencyColumn = 8;
		const int NetAmountColumn = 9;
		const int VatAmountColumn = 10;
		const int AmountColumn = 11;
		/// <summary>
		/// Columns 12 and 14 are not read by this reader.
		/// </summary>
		const int DueDateColumn = 13;
		const int AddressColumn = 15;
		const int ZipCodeColumn = 16;
		const int CityColumn = 17;
		const int CountryCodeColumn = 18;

		public const string DateFormat = "yyyy/MM/dd";

		static Encoding Encoding { get; } = Encoding.UTF8;

		public IEnumerable<IVoucher> Read(Stream stream)
		{
			List<CsvLine> t;
			using (var reader = new StreamReader(stream, Encoding))
			{
				t = reader.ReadToEnd()
					.Split('\n')
					.Skip(1) // Skip header row
					.Select((l, i) => new CsvLine((i + 1), l.TrimEnd('\r')))
					.ToList();
			}

			var invoices = new List<IVoucher>();

			// Rows whose Length is 1 or less are skipped without error.
			foreach (var l in t.Where(l => l.Length > 1))
			{
				try
				{
					// An organisation number made only of zeros or blanks, such as "000", becomes
					// null. Any other value is kept raw with its leading zeros, so "0123" stays
					// "0123".
					var organisationNumber = ((l.TryGet(OrganisationNumberColumn) ?? "").TrimStart('0').IsNullOrWhiteSpace() == false ? l.TryGet(OrganisationNumberColumn) : null);
					var invoice = new Voucher
					{
						NumberFormatted = l.GetValue(VoucherNumberColumn),
						VoucherTypeCode = l.GetValue(VoucherTypeColumn),
						Date = l.GetValue(InvoiceDateColumn).ParseDate(null, DateFormat),
						DateDue = l.GetValue(DueDateColumn).ParseDateNullable(null, DateFormat),
						NetAmount = l.GetValue(NetAmountColumn).ToDecimal(System.Globalization.CultureInfo.InvariantCulture),
						VatAmount = l.GetValue(VatAmountColumn).ToDecimal(System.Globalization.CultureInfo.InvariantCulture),
						Amount = l.GetValue(AmountColumn).ToDecimal(System.Globalization.CultureInfo.InvariantCulture),
						Kid = l.TryGet(KidColumn),
						Currency = l.TryGet(CurrencyColumn),
						Debtor = new Debtor
						{
							Address = new Address
							{
								Address1 = l.GetValue(AddressColumn),
								ZipCode = l.GetValue(ZipCodeColumn),
								City = l.GetValue(CityColumn),
								CountryCode = l.GetValue(CountryCodeColumn)
							},
							Number = l.GetValue(CustomerNumberColumn),
							Name = l.GetValue(CustomerNameColumn),
							OrganisationNumber = organisationNumber,
							Email = l.TryGet(CustomerEmailColumn)
						}
					};
					invoices.Add(invoice);
				}
				catch (Exception e)
				{
					// The original error is kept as the inner exception, and the number given
					// counts data rows from the header.
					throw new Exception($"Failed to read line {l.LineNumber}", e);
				}
			}

			return invoices;
		}
	}

}
