using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
	public static class NumberExtractor
	{
		/// <summary>
		/// Separators allowed between the letters of a hint word and between the hint and the
		/// number, so "fakt.nr:" and "k u n d e" still match.
		/// </summary>
		const string WhiteSpacesOrDots = @"(\s|\.|:)*";
		public static string CustomerNumber(string text, bool requireSingleMatch = true)
		{
			// Materialised once so the count check and the first element come from a single regex
			// pass.
			var cn = CustomerNumbers(text).ToReadOnlyCollection();
			// Several distinct matches throw unless the caller allows them; then only the first is
			// returned, and null when nothing matched.
			if (requireSingleMatch && cn.Count > 1)
				throw new System.Exception($"More than one customer number ({string.Join(",", cn)}) found in text {text}");
			else return cn.FirstOrDefault();
		}

		public static IEnumerable<string> CustomerNumbers(string text) =>
				ExtractNumbers(text, "kunde", "kundenummer", "kundenr", "kundenr", "debitor", "debitornummer", "debitornr", "customer", "customernumber", "customerno");

		public static string InvoiceNumber(string text, bool requireSingleMatch = true)
		{
			var invnr = InvoiceNumbers(text).ToReadOnlyCollection();
			if (requireSingleMatch && invnr.Count > 1)
				throw new System.Exception($"More than one invoice number ({string.Join(",", invnr)}) found in text {text}");
			else return invnr.FirstOrDefault();
		}

		public static string TryGetSingleInvoiceNumber(string text)
		{
			// Unlike InvoiceNumber this never throws: zero or several matches both give null.
			var invnr = InvoiceNumbers(text).ToReadOnlyCollection();
			if (invnr.Count == 1)
				return invnr.Single();
			return null;
		}

		public static IEnumerable<string> InvoiceNumbers(string text) => ExtractNumbers(text,
				"fnr", // kid,fnr 123456600 - customid 123456
				"kid",
				"fac nr",
				"fakt", // fakt.nr, faktnr, fakt 123456600
				"faktura", // faktura 11111 datoen 13.10.17
				"fakturanummer", // 20145001+fakturanummer+2016-02-29+ kroner 6888,20+sluttpakke+ kid +12321564
				"fakturanr", // fakturanr. 143431 19.07.18
				"faktnr", // faktnr 172938557 fakturadato 11.10.2017
				"fakturaer", // for 1931451 fakturaer på 150 kroner på
				"fakturanumre", // gjelder fakturanumre 196310, 197096 og 197539 NB!
				"fakturnr", // fakturnr. 196310 5040.0 abcd avch
				"kreditnota", // kreditnota for nedenstående, faktura nr.2176777 à kr. 39.570,00 – oppgjør kid 5002000626193669
				"kreditnotanr", // kreditnotanr 94044206 kreditnotadato 11.10.2018
				"krnr", // kreditnr(e) xxxxx og xxxxx
				"krnota", // hoved- og kredittnota kr.68.500,00 kredit 5111323 kid
				"krnotanr", // kreditnotanr 94044206 kreditnotadato 11.10.2018
				"knotanr", // Kreditnotanr. CN-CN18/0228834 fakturanr. 5512782660
			  "invoice", // 7277567 Invoice
 			  "invoiceno", // invoiceno 115099
	  		"invoicenumber", // Rechnung 24927611 Invoice-number
			  "rechnung",
			  "rechnungnr", // Ihre Rechnungs-Nr: 16036078
			  "rechnungnummer" // Rechnungsnummer 22332743
		);

		/// <summary>
		/// Amounts are replaced before matching, so "kr 1.234,50" cannot be read as a number. Each
		/// match can capture a list joined by commas, spaces, "og", "and", "pluss" and the like, so
		/// "fakturanumre 196310, 197096 og 197539" gives three numbers. A number may carry up to
		/// two capital letters on either side. With no hint words any number in the text matches.
		/// Empty or null text gives an empty sequence.
		/// </summary>
		public static IEnumerable<string> ExtractNumbers(string text, params string[] hintwords) =>
					string.IsNullOrEmpty(text)
					? System.Array.Empty<string>()
					: new Regex(
							(hintwords != null && hintwords.Length > 0 ? @"\b(" + string.Join("|", hintwords.Select(WordWithWhitespacesAndDots)) + @")" + WhiteSpacesOrDots : "") +
							@"((\b(?<nummer>[A-Z]{0,2}\d+[A-Z]{0,2})\b([,\s]|og|and|pluss|plus|minus|\+)*)+)",
							RegexOptions.Multiline
						)
				.Matches(RemoveAmounts(text))
						.Cast<Match>().Where(match => match.Success)
						.SelectMany(match => match.Groups["nummer"].Captures.Cast<Capture>(), (match, capture) => new { match, capture })
						.Where(a => IsValidNumber(a.capture.Value))
						.Select(a => a.capture.Value);

		/// <summary>
		/// Rejects numbers made only of zeros, such as "000".
		/// </summary>
		static bool IsValidNumber(string value) => !string.IsNullOrWhiteSpace(value.Trim('0'));

		public static string RemoveAmounts(string text)
		{
			if (text == null) return null;
			// Order matters: the grouped forms run first so "1.234,50" is replaced whole before
			// the ungrouped patterns could take only "234,50".
			new[] {
					AmountPattern(".", ","),
					AmountPattern(",", "."),
					AmountPattern(" ", "."),
					AmountPattern(" ", ","),
					AmountPattern("", "."),
					AmountPattern("", ",")
				}.ToList()
				.ForEach(r => text = r.Replace(text, "$$AMOUNT$$"));
			return text;
		}

		static Regex AmountPattern(string group, string dec)
		{
			// Matches amounts like "1.234,50", "12,50-" or "100,-". The lookbehind keeps a number
			// right after a comma, as in "196310,197096", from being taken as part of an amount.
			return new Regex(
							@"\b" +                   // digits preceded by word boundary
							@"(?<!,)" +              // but not preceded by , because of invoice number
							@"(-)?" +
							@"(\d{1,3})" +           // 1 to 3 digits
							@"(" +                   // followed by
							Regex.Escape(group) +          // one grouping char (zero to many times)
							@"\d{3})*" +       // and three digits (zero to many times)
							Regex.Escape(dec) +            // a decimal,
							@"(\d{2}(-)?\b|-)");         // and two digits and a word boundary and zero to one - OR one dash
		}

		/// <summary>
		/// Each letter matches either case, so "kid" also matches "KID" and "Kid".
		/// </summary>
		private static string WordWithWhitespacesAndDots(string word) =>
				"(" + string.Join(WhiteSpacesOrDots, word.Select(LowerOrUpper)) + ")";

		private static string LowerOrUpper(char c)
		{
			var s = c.ToString(System.Globalization.CultureInfo.InvariantCulture);
			return "(" + Regex.Escape(s.ToLowerInvariant()) + "|" + Regex.Escape(s.ToUpperInvariant()) + ")";
		}

	}
}
