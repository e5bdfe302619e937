/*
 * Validates organisation numbers by digit count for a fixed set of countries and detects a
 * two-letter country prefix. Parse and HasCorrectLength keep only the digits, then compare their
 * count with OrganisationNumberLength. An empty country code throws ArgumentException there, and
 * an unsupported one throws NotSupportedException, which TryVerifyCorrectLength turns into null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
	public static class OrganisationNumber
	{
		/// <summary>
		/// Returns the digit-only form, e.g. "987 654 321" with "NO" gives "987654321"; a wrong
		/// length throws with the expected length when required, and otherwise yields null.
		/// </summary>
		public static string Parse(string countryCode, string number, bool required)
		{
			number = GetNumberPart(number);

			if (!HasCorrectLength(countryCode, number))
			{
				if (required)
				{
					var length = OrganisationNumberLength(countryCode);
					throw new Exception(Library.Translation.Translations.ErrorOrganisationNumberInvalid.FormatString(length));
				}

				return null;
			}

			return number;
		}

		public static string GetNumberPart(string number)
		{
			// char.IsNumber also keeps other Unicode numeric characters; null becomes an empty
			// string.
			return new string((number ?? "").Where(char.IsNumber).ToArray());
		}

		public static bool? TryVerifyCorrectLength(string countryCode, string number)
		{
			try
			{
				return HasCorrectLength(countryCode, number);
			}
			catch (NotSupportedException)
			{
				return null;
			}
		}

		public static bool HasCorrectLength(string countryCode, string number)
		{
			if (number == null)
				return false;

			// Checked before the digits are extracted, so an e-mail-like value fails even if its
			// digit count matches.
			if (number.Contains("@"))
				return false;

			number = GetNumberPart(number);
			var length = OrganisationNumberLength(countryCode);
			return number.Length == length && number.IsNumber();
		}

		public static int OrganisationNumberLength([NotNull] string countryCode)
		{
			if (string.IsNullOrEmpty(countryCode))
				throw new ArgumentException("Value cannot be null or empty.", nameof(countryCode));

			// Comparisons ignore case, so "no" and "Sj" both give 9.
			if (string.Equals("NO", countryCode, StringComparison.InvariantCultureIgnoreCase) || string.Equals("SJ", countryCode, StringComparison.InvariantCultureIgnoreCase))
				return 9;
			if (string.Equals("DK", countryCode, StringComparison.InvariantCultureIgnoreCase))
				return 8;
			if (string.Equals("SE", countryCode, StringComparison.InvariantCultureIgnoreCase))
				return 10;
			if (string.Equals("CH", countryCode, StringComparison.InvariantCultureIgnoreCase))
				return 9;
			if (string.Equals("PL", countryCode, StringComparison.InvariantCultureIgnoreCase))
				return 10;
			if (string.Equals("FI", countryCode, StringComparison.InvariantCultureIgnoreCase))
				return 8;
			if (string.Equals("DE", countryCode, StringComparison.InvariantCultureIgnoreCase))
				return 9;
			throw new NotSupportedException("Country '" + countryCode + "' not supported");
		}

		public static string TryGetCountryCode(string organisationNumber)
		{
			/* To determine if it's international we first remove - and space to achieve a uniform string. Then we see if it has the right length. Doing this
			 * would consider 123.456.789 to be international, which isn't correct. Therefore we require there to be at least 8 numbers in the string. The
			 * last but should in theory suffice.
			 */
			if (organisationNumber.IsNullOrWhiteSpace())
				return null;

			var n = organisationNumber.Trim().Replace(" ", "").Replace("-", "").Replace(".", "");

			// Example: "SE 556677-8899" becomes "SE5566778899", 12 characters with 10 digits, so
			// its first two characters are tested.
			if (n.Length >= 10 && n.Count(char.IsNumber) >= 8)
			{
				var countryCode = n.Substring(0, 2);

				// The third character must not be a letter, so a value such as "ABCD12345678"
				// gives null.
				if (countryCode.All(char.IsLetter) && !char.IsLetter(n[2]))
					return countryCode.ToUpper();
			}

			return null;
		}
	}
}
