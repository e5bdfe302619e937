/*
 * Reads debtors from the first worksheet of an Excel workbook, one debtor per row starting at the
 * second row. Number, name, address, zip code, city, phone and email come from the first seven
 * columns in that order.
 */
using Galsarix.Ics.Contracts;
using Infragistics.Documents.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
namespace Galsarix.Ics.FileFormats
{
	[FileFormatType(FileFormatType.Excel)]
	public class VismaExcelDebtorFileReader : IDebtorFileReader
	{
		public IEnumerable<IDebtor> Read(Stream stream)
		{
			var worksheet = Workbook.Load(stream).Worksheets[0];
			var rows = worksheet.Rows;
			var debtors = new List<Debtor>();
			int i = 1;
			try
			{
				for (; i < rows.Count(); i++)
				{
					var cells = rows.GetCells(i);
					debtors.Add(new Debtor
					{
						Number = cells.GetValue(0),
						Name = cells.GetValue(1),
						Address = new Address
						{
							Address1 = cells.GetValue(2),
							ZipCode = cells.GetValue(3),
							City = cells.GetValue(4)
						},
						Phone = cells.GetValue(5),
						Email = cells.GetValue(6),
					});
				}
			}
			catch (Exception ex)
			{
				// The index is the zero-based number of the row that failed, and the original
				// error is kept as the inner exception.
				throw new Exception("Failed to parse file at index " + i, ex);
			}
			return debtors;
		}
	}
}
