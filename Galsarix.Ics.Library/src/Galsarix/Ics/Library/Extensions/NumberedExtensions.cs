using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.Library
{
	public static class NumberedExtensions
	{
		/// <summary>
		/// The number inside a formatted number: "INV-00123" gives 123. A text with no digits gives
		/// zero, or throws when asked to.
		/// </summary>
		public static long GetNumber(this string numberFormatted, bool throwExceptionOnParseFailure = false)
		{
			var match = numberFormatted == null ? Match.Empty : Regex.Match(numberFormatted, @"\d+(?!.*\d)");
			if (match.Success && long.TryParse(match.Value, NumberStyles.None, CultureInfo.InvariantCulture, out var number)) return number;
			if (throwExceptionOnParseFailure) throw new FormatException($"'{numberFormatted}' holds no number");
			return 0;
		}

		/// <summary>
		/// The composite format that gives numberFormatted from number: "INV-00123" with 123 gives
		/// "INV-{0:00000}", "INV-123" gives "INV-{0}". Null when the text does not end in the number.
		/// </summary>
		public static string GetNumberFormat(this string numberFormatted, long number)
		{
			if (string.IsNullOrEmpty(numberFormatted)) return null;
			var match = Regex.Match(numberFormatted, @"\d+(?!.*\d)");
			if (!match.Success || !long.TryParse(match.Value, NumberStyles.None, CultureInfo.InvariantCulture, out var found) || found != number) return null;
			string Literal(string s) => s.Replace("{", "{{").Replace("}", "}}");
			var placeholder = match.Value.Length > 1 && match.Value[0] == '0' ? "{0:" + new string('0', match.Length) + "}" : "{0}";
			return Literal(numberFormatted.Substring(0, match.Index)) + placeholder + Literal(numberFormatted.Substring(match.Index + match.Length));
		}

		public static string GetNumberFormat(this INumberedFormatted item) => item.NumberFormatted.GetNumberFormat(item.Number);

		/// <summary>
		/// The number written with the format: a composite format ("INV-{0:00000}") or a numeric one
		/// ("00000"); no format gives the plain number.
		/// </summary>
		internal static string FormatNumber(this long number, string numberFormat) =>
			string.IsNullOrEmpty(numberFormat) ? number.ToString(CultureInfo.InvariantCulture)
			: numberFormat.Contains("{") ? string.Format(CultureInfo.InvariantCulture, numberFormat, number)
			: number.ToString(numberFormat, CultureInfo.InvariantCulture);
	}
}
