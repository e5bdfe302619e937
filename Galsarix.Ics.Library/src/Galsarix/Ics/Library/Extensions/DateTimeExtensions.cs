using System;
using System.Globalization;

namespace Galsarix.Ics.Library
{
	public static class DateTimeExtensions
	{
		/// <summary>
		/// Null where the text does not match the format; the culture defaults to the invariant one.
		/// </summary>
		public static DateTime? TryParseDateExact(this string text, string format, IFormatProvider provider = null, DateTimeStyles styles = DateTimeStyles.None) =>
			DateTime.TryParseExact(text?.Trim(), format, provider ?? CultureInfo.InvariantCulture, styles, out var date) ? date : (DateTime?)null;

		public static string ToInvariantCultureString(this DateTime date, string format = null) => date.ToString(format, CultureInfo.InvariantCulture);

		/// <summary>
		/// Null dates give null.
		/// </summary>
		public static string ToInvariantCultureString(this DateTime? date, string format = null) => date?.ToString(format, CultureInfo.InvariantCulture);

		public static string ToInvariantCultureString(this DateTimeOffset date, string format = null) => date.ToString(format, CultureInfo.InvariantCulture);

		public static string ToInvariantCultureString(this DateTimeOffset? date, string format = null) => date?.ToString(format, CultureInfo.InvariantCulture);

		public static string ToShortDateString(this DateTime date, IFormatProvider provider) => date.ToString("d", provider);

		public static string ToShortDateString(this DateTime? date, IFormatProvider provider = null) => date?.ToString("d", provider ?? CultureInfo.CurrentCulture);

		public static DateTime Min(this DateTime date, DateTime other) => date <= other ? date : other;

		public static DateTime Max(this DateTime date, DateTime other) => date >= other ? date : other;

		/// <summary>
		/// An unset (default) date gives the fallback.
		/// </summary>
		public static DateTime GetValueOrDefault(this DateTime date, DateTime defaultValue) => date == default ? defaultValue : date;

		public static bool IsDifferentMonthThan(this DateTime date, DateTime other) => date.Year != other.Year || date.Month != other.Month;

		public static DateTime? IfNotNullOrDefaultOrMinValue(this DateTime? date) => date == null || date.Value == default || date.Value == DateTime.MinValue ? null : date;

		/// <summary>
		/// Inclusive counts both ends as inside; otherwise the end is outside.
		/// </summary>
		public static bool InRange(this (DateTime From, DateTime To) range, DateTime date, bool inclusive) =>
			date >= range.From && (inclusive ? date <= range.To : date < range.To);

		public static bool IsValidDateRange(this (DateTime From, DateTime To) range) => range.From <= range.To;
	}
}
