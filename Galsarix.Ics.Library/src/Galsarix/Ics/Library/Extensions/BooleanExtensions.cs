using System;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.Library
{
	public static class BooleanExtensions
	{
		/// <summary>
		/// "true"/"false", or "True"/"False" when lowerCase is off.
		/// </summary>
		public static string ToInvariantCultureString(this bool value, bool lowerCase = true) => lowerCase ? (value ? "true" : "false") : value.ToString();

		public static int ToInt32(this bool value) => value ? 1 : 0;

		/// <summary>
		/// The translated Yes or No; null stays null.
		/// </summary>
		public static string YesNo(this bool? value) => value == null ? null : value.Value ? Translations.Yes : Translations.No;

		/// <summary>
		/// Blank or unreadable text gives null.
		/// </summary>
		public static bool? TryParseBoolean(this string text)
		{
			try
			{
				return text.ToBooleanNullable();
			}
			catch (FormatException)
			{
				return null;
			}
		}
	}
}
