/*
 * Reads voucher kinds from a semicolon-separated list, skipping one header line, with field 0 as
 * number and field 1 as name. The voucher type is inferred from the Norwegian name text. Names
 * matching no rule get a null type. The open-items reader turns a null type into Payment, while
 * the transactions reader skips such kinds.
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
	public class DiBusinessExchangeVoucherKindsFileReader
	{
		public IEnumerable<ICustomVoucherType> Read(Stream stream)
		{
			string text;
			using (var reader = new StreamReader(stream, System.Text.Encoding.GetEncoding(1252)))
			{
				text = reader.ReadToEnd();
			}

			var voucherTypes = new List<ICustomVoucherType>();
			foreach (var line in text.Split('\n').Skip(1)
				.Select((l, i) => new CsvLine(i + 1, l.Trim(), ";", ';', "\"")).Where(l => !string.IsNullOrEmpty(l.GetText()))
				)
			{
				try
				{
					var name = line[1].Trim();
					var voucherType = new CustomVoucherType
						{
							Number = line[0].Trim(),
							Name = name,
							VoucherType = GetVoucherType(name)
						};
					voucherTypes.Add(voucherType);
				}
				catch (Exception e)
				{
					throw new Exception("Failed to read line " + line.LineNumber + Environment.NewLine + line, e);
				}
			}
			return voucherTypes;
		}

		/// <summary>
		/// Rules are tried in order and the first match wins, all ignoring case. For example, "Bank
		/// innbetaling" gives Payment and "Renter" gives Reminder. "Faktura" and "Kreditnota" match
		/// only as whole names through EqualText, while the other rules match prefixes.
		/// </summary>
		private static VoucherType? GetVoucherType(string text)
		{
			if (text.StartsWith("Utg. fakt", StringComparison.InvariantCultureIgnoreCase) ||
				text.StartsWith("Utgående fakt", StringComparison.InvariantCultureIgnoreCase) ||
				text.EqualText("Faktura"))
				return VoucherType.Invoice;
			if (text.StartsWith("Utg. kred", StringComparison.InvariantCultureIgnoreCase) ||
				text.StartsWith("Utgående kred", StringComparison.InvariantCultureIgnoreCase) ||
				text.EqualText("Kreditnota"))
				return VoucherType.CreditNote;
			if (text.StartsWith("Kasse", StringComparison.InvariantCultureIgnoreCase) ||
				text.StartsWith("Bank", StringComparison.InvariantCultureIgnoreCase))
				return VoucherType.Payment;
			if (text.StartsWith("Rente", StringComparison.InvariantCultureIgnoreCase))
				return VoucherType.Reminder;
			return null;
		}
	}
}
