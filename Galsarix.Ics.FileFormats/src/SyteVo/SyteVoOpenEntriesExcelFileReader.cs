/*
 * Reads a headerless open-entries spreadsheet through the generic Excel reader. It maps zero-based
 * columns to invoice fields and parses numbers with Norwegian formatting. Vouchers with zero
 * remainder are then dropped, so only entries still owing something are returned.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.SyteVo
{
	[FileFormatType(FileFormatType.Excel)]
	public class SyteVoOpenEntriesExcelFileReader : IInvoiceFileReader
	{
		public IEnumerable<IVoucher> Read(Stream stream)
		{
			IEnumerable<IVoucher> list = new GenericExcel2007InvoiceFileReader(new AddressExtractor())
			{
				HasHeaders = false,
				StartRowIndex = 0,
				NumberFormatProvider = new CultureInfo("nb-NO"),
				InvoiceNumberColumn = 0,
				InvoiceDateColumn = 1,
				DueDateColumn = 2,
				CustomerNumberColumn = 6,
				CustomerNameColumn = 7,
				AmountColumn = 8,
				RemainderColumn = 9
			}.Read(stream);
			// The filter is lazy and runs as the caller enumerates.
			return list.Where(v => v.GetRemainder() != 0);
		}
	}
}
