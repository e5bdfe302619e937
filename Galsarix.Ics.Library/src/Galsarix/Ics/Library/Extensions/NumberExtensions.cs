using System;
using System.Globalization;

namespace Galsarix.Ics.Library
{
	public static class NumberExtensions
	{
		/// <summary>
		/// Two decimals with group separators: 1234.5 gives "1,234.50" in the invariant culture.
		/// </summary>
		public static string ToAmountString(this decimal amount, IFormatProvider provider = null) => amount.ToString("N2", provider ?? CultureInfo.CurrentCulture);

		public static string ToAmountString(this decimal? amount, IFormatProvider provider = null) => amount?.ToAmountString(provider);

		public static string ToInvariantCultureString(this decimal value, string format = null) => value.ToString(format, CultureInfo.InvariantCulture);

		public static string ToInvariantCultureString(this decimal? value, string format = null) => value?.ToString(format, CultureInfo.InvariantCulture);

		public static string ToInvariantCultureString(this int value, string format = null) => value.ToString(format, CultureInfo.InvariantCulture);

		public static string ToInvariantCultureString(this int? value, string format = null) => value?.ToString(format, CultureInfo.InvariantCulture);

		public static string ToInvariantCultureString(this long value, string format = null) => value.ToString(format, CultureInfo.InvariantCulture);

		public static string ToInvariantCultureString(this long? value, string format = null) => value?.ToString(format, CultureInfo.InvariantCulture);

		/// <summary>
		/// Rounds half away from zero, as amounts are rounded on paper.
		/// </summary>
		public static decimal RoundAmount(this decimal amount, int decimals = 2) => Math.Round(amount, decimals, MidpointRounding.AwayFromZero);

		public static decimal? RoundAmount(this decimal? amount, int decimals = 2) => amount?.RoundAmount(decimals);

		/// <summary>
		/// Cuts towards minus infinity at the given number of decimals.
		/// </summary>
		public static decimal FloorDecimal(this decimal value, int decimals)
		{
			var factor = 10m.Pow(decimals);
			return Math.Floor(value * factor) / factor;
		}

		public static decimal Pow(this decimal value, int exponent)
		{
			var result = 1m;
			for (var i = 0; i < Math.Abs(exponent); i++) result *= value;
			return exponent < 0 ? 1m / result : result;
		}

		/// <summary>
		/// The decimals actually used: 1.50m gives 1.
		/// </summary>
		public static int NumberOfDecimals(this decimal value)
		{
			var decimals = 0;
			while (value != Math.Round(value, decimals)) decimals++;
			return decimals;
		}

		/// <summary>
		/// The amount in hundredths: 12.34 gives 1234.
		/// </summary>
		public static long WithoutDecimalPoint(this decimal amount) => (long)Math.Round(amount * 100m, 0, MidpointRounding.AwayFromZero);

		public static bool IsNullOrZero(this decimal? value) => value.GetValueOrDefault() == 0m;

		public static bool IsNotNullOrZero(this decimal? value) => !value.IsNullOrZero();

		public static bool IsNullOrEmpty(this decimal? value) => value.IsNullOrZero();

		public static decimal? IfNotNullOrZero(this decimal? value) => value.IsNullOrZero() ? null : value;

		public static decimal? IfNotZero(this decimal value) => value == 0m ? (decimal?)null : value;

		public static decimal GetValueOrDefault(this decimal value, decimal defaultValue = 0m) => value == 0m ? defaultValue : value;

		public static int GetValueOrDefault(this int value, int defaultValue) => value == 0 ? defaultValue : value;

		public static int ToInt32(this decimal? value) => (int)value.GetValueOrDefault();

		public static int ToInt32(this decimal value) => (int)value;

		public static long ToInt64(this decimal value) => (long)value;

		/// <summary>
		/// The VAT amount as a percentage of the net amount, to two decimals; zero net gives zero.
		/// </summary>
		public static decimal GetVatPercentage(this decimal? vatAmount, decimal netAmount) =>
			netAmount == 0m ? 0m : Math.Round(vatAmount.GetValueOrDefault() / netAmount * 100m, 2, MidpointRounding.AwayFromZero);

		/// <summary>
		/// Null gives zero.
		/// </summary>
		public static decimal GetValue(this decimal? value) => value.GetValueOrDefault();

		/// <summary>
		/// Null for a negative value, such as IndexOf's -1.
		/// </summary>
		public static int? IfNotNegative(this int value) => value < 0 ? (int?)null : value;

		public static int Min(this int value, int other) => Math.Min(value, other);

		public static int Max(this int value, int other) => Math.Max(value, other);

		public static long Max(this long value, long other) => Math.Max(value, other);

		/// <summary>
		/// Null counts as the other value.
		/// </summary>
		public static long Max(this long? value, long other) => Math.Max(value ?? other, other);
	}
}
