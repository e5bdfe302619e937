using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Galsarix.Ics.Library;
using Galsarix.Ics.Contracts;
namespace Galsarix.Ics.FileFormats
{
	[FileFormatType(FileFormatType.CommaSeparatedValues)]
	public class VismaContractingDebtorFileReader : IDebtorFileReader
	{
		/// <summary>
		/// This is an iterator, so the stream is read and disposed only when enumeration starts.
		/// </summary>
		public IEnumerable<IDebtor> Read(Stream stream)
		{
			string text;
			using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
			{
				text = reader.ReadToEnd();
			}
			// Splits on '\n' and trims, which also drops a trailing '\r'. Lines with one field or
			// fewer are skipped. Missing trailing fields are left null.
			foreach (var csv in text
				.Split('\n')
				.Select(l => CsvExtensions.SplitCsv(l.Trim(), ";", ';', true, '"', false))
				.Where(csv => csv.Length > 1))
			{
				// A zip code of "0" is treated as none.
				yield return new Debtor
				{
					Number = csv[0].Trim(),
					Name = csv[1],
					Address = new Address
					{
						Address1 = csv.Length > 2 ? csv[2] : null,
						ZipCode = csv.Length > 3 && csv[3] != "0" ? csv[3] : null,
						City = csv.Length > 4 ? csv[4] : null
					}
				};
			}
		}
	}
}
