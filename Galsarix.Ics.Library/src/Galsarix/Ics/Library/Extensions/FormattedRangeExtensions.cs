using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.Library
{
	/// <summary>
	/// A range with no first number starts at 1; one with no last number runs on without end
	/// ("00501-?"), unless a RangeLastNumberMode that falls back to the first number is asked for.
	/// </summary>
	public static class FormattedRangeExtensions
	{
		public static long GetFrom(this IFormattedRange range) => range.First ?? 1;

		public static long GetTo(this IFormattedRange range, long fallbackToValue = long.MaxValue) => range.Last ?? fallbackToValue;

		/// <summary>
		/// The first number written with the range's format; useNumberFormat false gives the plain
		/// number.
		/// </summary>
		public static string GetFormattedFrom(this IFormattedRange range, bool useNumberFormat = true) =>
			range.GetFrom().FormatNumber(useNumberFormat ? range.NumberFormat : null);

		/// <summary>
		/// Null for a range with no last number.
		/// </summary>
		public static string GetFormattedTo(this IFormattedRange range, bool useNumberFormat = true) =>
			range.Last?.FormatNumber(useNumberFormat ? range.NumberFormat : null);

		/// <summary>
		/// "00501-00600", "00501" for a single number, "00501-?" for a range with no end.
		/// </summary>
		public static string GetFormattedRange(this IFormattedRange range)
		{
			var from = range.First.HasValue ? range.GetFormattedFrom() : "?";
			if (range.First.HasValue && range.Last == range.First) return from;
			return from + "-" + (range.GetFormattedTo() ?? "?");
		}

		public static string ToRangesString<T>(this IEnumerable<T> ranges) where T : IFormattedRange => string.Join(", ", ranges.Select(r => r.GetFormattedRange()));

		/// <summary>
		/// With FallbackToFirstNumber or LastForSingle a range with no last number holds its first
		/// number only; every other mode lets it run on.
		/// </summary>
		public static bool InRange(this IFormattedRange range, long number, RangeLastNumberMode lastNumberMode = RangeLastNumberMode.FullRange)
		{
			var last = range.Last ?? (lastNumberMode == RangeLastNumberMode.FallbackToFirstNumber || lastNumberMode == RangeLastNumberMode.LastForSingle ? range.GetFrom() : long.MaxValue);
			return number >= range.GetFrom() && number <= last;
		}

		/// <summary>
		/// A text that is not a whole number is outside every range; extractNumber takes the
		/// number out of a formatted text instead ("INV-00123" counts as 123).
		/// </summary>
		public static bool InRange(this IFormattedRange range, string number, bool extractNumber = false)
		{
			if (extractNumber) return number.IsNotNullOrEmpty() && number.Any(char.IsDigit) && range.InRange(number.GetNumber());
			return number.IsNumber() && long.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out var value) && range.InRange(value);
		}

		/// <summary>
		/// The number must be in range and, where the range has a format, be written in it.
		/// </summary>
		public static bool InRange(this IFormattedRange range, string numberFormatted, long number, RangeLastNumberMode lastNumberMode) =>
			range.InRange(number, lastNumberMode) && (range.NumberFormat.IsNullOrEmpty() || number.FormatNumber(range.NumberFormat) == numberFormatted);

		public static bool InRange(this IFormattedRange range, long number, string numberFormatted) => range.InRange(numberFormatted, number, RangeLastNumberMode.FullRange);

		public static bool InRange(this IFormattedRange range, INumberedFormatted item) => range.InRange(item.Number);

		public static bool InRange(this IEnumerable<IFormattedRange> ranges, string number, bool extractNumber = false) => ranges.Any(r => r.InRange(number, extractNumber));

		public static bool InRange(this IEnumerable<IFormattedRange> ranges, long number, RangeLastNumberMode lastNumberMode = RangeLastNumberMode.FullRange) => ranges.Any(r => r.InRange(number, lastNumberMode));

		public static bool Contains(this IEnumerable<IFormattedRange> ranges, string number) => ranges.InRange(number);

		public static bool Contains(this IEnumerable<IRange> ranges, string number) => ranges.Any(r => r.InRange(number));

		/// <summary>
		/// Reads "1000-1999, 3000, 4000-?" (commas or semicolons between ranges); a number alone is
		/// a range of one. Blank text gives null.
		/// </summary>
		public static IReadOnlyCollection<IFormattedRange> ParseRanges(this string text)
		{
			if (string.IsNullOrWhiteSpace(text)) return null;
			return text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
			           .Select(p => p.Trim())
			           .Where(p => p.Length > 0)
			           .Select(ParseRange)
			           .ToReadOnlyCollection();
		}

		public static IReadOnlyCollection<IRange> GetIRanges(this string text) => (text.ParseRanges() ?? Array.Empty<IFormattedRange>()).Cast<IRange>().ToReadOnlyCollection();

		private static IFormattedRange ParseRange(string text)
		{
			// The dash that parts the range has a number or "?" on each side (the last may be left
			// out), so "INV-501" is one number and "INV-501-INV-600" a range.
			bool IsEnd(string part, bool mayBeEmpty) => part == "?" || part.Any(char.IsDigit) || (mayBeEmpty && part.Length == 0);
			var dash = Enumerable.Range(0, text.Length)
			                     .Where(i => text[i] == '-' && IsEnd(text.Substring(0, i).Trim(), false) && IsEnd(text.Substring(i + 1).Trim(), true))
			                     .Select(i => (int?)i)
			                     .FirstOrDefault() ?? -1;
			var first = dash < 0 ? text : text.Substring(0, dash).Trim();
			var last = dash < 0 ? text : text.Substring(dash + 1).Trim();
			long? Number(string part) => part.Length == 0 || part == "?" ? (long?)null : part.GetNumber(true);
			var from = Number(first);
			var format = from.HasValue ? first.GetNumberFormat(from.Value) : null;
			return new FormattedRange(from, Number(last), format);
		}

		/// <summary>
		/// Runs of consecutive numbers, each as its first and last item: 1, 2, 3, 5 gives (1, 3)
		/// and (5, 5).
		/// </summary>
		public static IEnumerable<(T first, T last)> GetRanges<T>(this IEnumerable<T> items, Func<T, long> getNumber)
		{
			var run = new List<T>();
			foreach (var item in items.OrderBy(getNumber))
			{
				if (run.Count > 0 && getNumber(item) - getNumber(run[run.Count - 1]) > 1)
				{
					yield return (run[0], run[run.Count - 1]);
					run.Clear();
				}
				run.Add(item);
			}
			if (run.Count > 0) yield return (run[0], run[run.Count - 1]);
		}

		/// <summary>
		/// Runs of consecutive numbers among items of one number format, with the newest date of
		/// each run. equalsAllowed lets items with the same number stay in one run; otherwise a
		/// repeated number starts a new one. maxRanges, when given, joins the runs with the
		/// smallest gaps until no more are left.
		/// </summary>
		public static IEnumerable<(T from, T to, DateTime? newestDate)> GetRanges<T>(this IEnumerable<T> items, bool equalsAllowed = true, int? maxRanges = null)
			where T : INumberedFormatted
		{
			var runs = new List<List<T>>();
			foreach (var format in items.GroupBy(i => i.GetNumberFormat()))
			{
				List<T> run = null;
				foreach (var item in format.OrderBy(i => i.Number))
				{
					var gap = run == null ? -1 : item.Number - run[run.Count - 1].Number;
					if (run == null || gap > 1 || (gap == 0 && !equalsAllowed))
					{
						run = new List<T>();
						runs.Add(run);
					}
					run.Add(item);
				}
			}

			while (maxRanges.HasValue && runs.Count > Math.Max(1, maxRanges.Value))
			{
				var join = Enumerable.Range(0, runs.Count - 1)
				                     .Where(i => Equals(runs[i][0].GetNumberFormat(), runs[i + 1][0].GetNumberFormat()))
				                     .OrderBy(i => runs[i + 1][0].Number - runs[i][runs[i].Count - 1].Number)
				                     .Select(i => (int?)i)
				                     .FirstOrDefault();
				if (join == null) break;
				runs[join.Value].AddRange(runs[join.Value + 1]);
				runs.RemoveAt(join.Value + 1);
			}

			return runs.Select(r => (r[0], r[r.Count - 1], r.OfType<IDated>().Select(d => (DateTime?)d.Date).Max())).ToList();
		}

		private sealed class FormattedRange : IFormattedRange, IRange
		{
			public FormattedRange(long? first, long? last, string numberFormat)
			{
				First = first;
				Last = last;
				NumberFormat = numberFormat;
			}

			public long? First { get; }

			public long? Last { get; }

			public string NumberFormat { get; }

			public bool InRange(string number) => this.InRange(number, false);

			public bool InRange(long number) => FormattedRangeExtensions.InRange(this, number);

			public override string ToString() => this.GetFormattedRange();
		}
	}
}
