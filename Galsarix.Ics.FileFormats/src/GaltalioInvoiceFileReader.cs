using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
	/// <summary>
	/// Reads the exact invoice files that we receive from our agreement with Galtalio for operating
	/// their accounting. The code in this file will not read other files, and will not be compatible with
	/// other versions of Galtalio's file.
	/// </summary>
	[FileFormatType(FileFormatType.CommaSeparatedValues)]
	public class GaltalioInvoiceFileReader : IInvoiceFileReader
	{
		public IEnumerable<IVoucher> Read(Stream stream)
		{
			var vouchers = new List<IVoucher>();
			foreach (var csv in ReadStream(stream))
			{
				try
				{
					// Lines whose first column is not a whole number, such as headers or totals,
					// are skipped.
					if (!long.TryParse(csv[0], out var invoiceNo)) // HACK: Just skip this line
						continue;

					// The five fixed columns are invoice number, invoice date, due date and the
					// two amount parts; every column between is a name line, joined with ", ".
					var noOfLines = csv.Length - 5;
					var name = "";
					for (var i = 3; i < 3 + noOfLines; i++)
					{
						if (i > 3) name += ", ";
						name += csv[i].Replace("?", "");
					}

					// The amount is split across the last two columns because the comma separator
					// also splits the number; concatenated it is in hundredths, so "1234" and "50"
					// give 123450 / 100 = 1234.50.
					var ex = (csv[csv.Length - 2] + csv[csv.Length - 1]).Replace("?", "").ToDecimal();
					var amount = ex / 100;
					vouchers.Add(new Voucher
					{
						Number = invoiceNo,
						Date = DateTime.ParseExact(csv[1], "dd.MM.yyyy", CultureInfo.InvariantCulture),
						DateDue = DateTime.ParseExact(csv[2], "dd.MM.yyyy", CultureInfo.InvariantCulture),
						Debtor = new Debtor { Name = name },
						Amount = amount
					});
				}
				catch (Exception ex)
				{
					// All lines are parsed before returning, so one bad line fails the whole file
					// with its line number and text.
					throw new Exception($"Failed to parse line {csv.LineNumber} ({csv.GetText()})", ex);
				}
			}
			return vouchers;
		}

		private IEnumerable<CsvLine> ReadStream(Stream stream)
		{
			using var streamReader = new StreamReader(stream);
			var lineNumber = 1;
			string line;
			while ((line = streamReader.ReadLine()) != null)
				yield return new CsvLine(lineNumber++, line, ",", ',', @"""");
		}
	}
}
