/*
 * Turns a semicolon-separated customer export, read as Windows-1252 text, into debtor objects,
 * using the injected address extractor to split address text. The first two lines are skipped and
 * blank lines are dropped. Each remaining line always gives a number and a name. Lines with more
 * than two non-empty fields also get an address, country, organisation number and contact fields.
 * A line that fails is rethrown with its line number and text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats.DiBusinessExchange
{
	public class DiBusinessExchangeCustomersFileReader : IDebtorFileReader
	{
		private readonly AddressExtractor _addressExtractor;

		public DiBusinessExchangeCustomersFileReader(AddressExtractor addressExtractor)
		{
			_addressExtractor = addressExtractor;
		}

		public IEnumerable<IDebtor> Read(Stream stream)
		{
			string text;
			using (var reader = new StreamReader(stream, System.Text.Encoding.GetEncoding(1252)))
			{
				text = reader.ReadToEnd();
			}

			var debtors = new List<IDebtor>();
			// Select numbers lines before the blank-line filter, so numbering starts at 1 on the
			// first line after the two skipped ones and blank lines still use up a number.
			foreach (var line in text.Split('\n')
				.Skip(2)
				.Select((l, i) => new CsvLine(i + 1, l.Trim(), ";", ';', "\""))
				.Where(l => !string.IsNullOrEmpty(l.GetText()))
				)
			{
				try
				{
					var debtor = new Debtor
					{
						Number = line[0],
						Name = line[1]
					};
					// A line holding only number and name gives a debtor with no address or
					// contact data, and the high field indexes below are not read.
					if (line.Count<string>(c => !string.IsNullOrEmpty(c)) > 2)
					{
						// Fields 12 and 13 and field 2 are joined with newlines into one block for
						// the extractor, in that order.
						var address = _addressExtractor.Extract(line[12] + Environment.NewLine + line[13] + Environment.NewLine + line[2]).AsAddress();
						address.CountryCode = line[3];
						// A zip code made only of zeros, such as "0000", trims to empty and is
						// cleared. "0150" trims to "150" and is kept as "0150".
						if (address.ZipCode != null && address.ZipCode.TrimStart('0').Length == 0)
							address.ZipCode = null;
						debtor.Address = address;
						debtor.OrganisationNumber = line[4];
						debtor.Email = line[19];
						debtor.Phone = line[20];
						debtor.PrivatePhone = line[21];
						debtor.CellPhone = line[22].Trim('\'');
					}
					debtors.Add(debtor);
				}
				catch (Exception e)
				{
					throw new Exception("Failed to read line " + line.LineNumber + Environment.NewLine + line, e);
				}
			}
			return debtors;
		}
	}
}
