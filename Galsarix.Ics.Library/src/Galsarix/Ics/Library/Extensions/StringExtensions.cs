using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Galsarix.Ics.Library
{
	public static class StringExtensions
	{
		public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);

		public static bool IsNotNullOrEmpty(this string text) => !string.IsNullOrEmpty(text);

		/// <summary>
		/// The extra strings given count as white space too.
		/// </summary>
		public static bool IsNullOrWhiteSpace(this string text, params string[] additionalWhiteSpace) =>
			string.IsNullOrWhiteSpace((additionalWhiteSpace ?? Array.Empty<string>()).Where(s => !string.IsNullOrEmpty(s)).Aggregate(text, (t, s) => t?.Replace(s, "")));

		public static bool IsNotNullOrWhiteSpace(this string text) => !string.IsNullOrWhiteSpace(text);

		/// <summary>
		/// Null or empty text gives the fallback.
		/// </summary>
		public static string GetValueOrDefault(this string text, string defaultValue) => string.IsNullOrEmpty(text) ? defaultValue : text;

		/// <summary>
		/// The fallback is only worked out when the text is null or empty.
		/// </summary>
		/// <summary>
		/// The first of the text and the fallbacks that is not null or empty.
		/// </summary>
		public static string GetValueOrDefault(this string text, string defaultValue, params string[] moreDefaultValues) =>
			new[] { text, defaultValue }.Concat(moreDefaultValues ?? Array.Empty<string>()).FirstOrDefault(t => !string.IsNullOrEmpty(t));

		/// <summary>
		/// Null gives the empty string.
		/// </summary>
		public static string GetValueOrDefault(this string text) => text ?? "";

		public static string GetValueOrDefault(this string text, Func<string> defaultValue) => string.IsNullOrEmpty(text) ? defaultValue() : text;

		public static string IfNotNullOrWhiteSpace(this string text) => string.IsNullOrWhiteSpace(text) ? null : text;

		/// <summary>
		/// Null for null, empty or default text ("0", "0000-00-00" and the like).
		/// </summary>
		public static string IfNotNullOrDefault(this string text, string defaultValue) => text.IsNullOrDefault(defaultValue) ? null : text;

		/// <summary>
		/// Null for blank text and for text that is only zeros ("0", "000").
		/// </summary>
		public static string IfNotNullOrZero(this string text) => string.IsNullOrWhiteSpace(text) || text.Trim().All(c => c == '0') ? null : text;

		public static bool IsNullOrDefault(this string text, string defaultValue) => text.IsNullOrDefault(defaultValue, StringComparison.Ordinal);

		public static bool IsNullOrDefault(this string text, string defaultValue, StringComparison comparison) => string.IsNullOrEmpty(text) || string.Equals(text, defaultValue, comparison);

		public static bool IsNullOrWhitespaceOrDefault(this string text, string defaultValue, StringComparison comparison = StringComparison.Ordinal) => string.IsNullOrWhiteSpace(text) || string.Equals(text.Trim(), defaultValue, comparison);

		/// <summary>
		/// Case-insensitive comparison; two nulls are equal.
		/// </summary>
		public static bool EqualText(this string text, string other) => string.Equals(text, other, StringComparison.OrdinalIgnoreCase);

		/// <summary>
		/// True when the text holds digits only.
		/// </summary>
		public static bool IsNumber(this string text) => !string.IsNullOrEmpty(text) && text.All(c => c >= '0' && c <= '9');

		public static bool IsNumber(this char c) => char.IsNumber(c);

		public static bool IsLetter(this char c) => char.IsLetter(c);

		public static string IfNumber(this string text) => text.IsNumber() ? text : null;

		/// <summary>
		/// Cuts the text to at most maxLength characters; the suffix, when given, ends cut text and
		/// counts towards the length. Trim removes surrounding white space first.
		/// </summary>
		public static string MaxLength(this string text, int maxLength, bool trim = true, string suffix = null)
		{
			if (text == null) return null;
			if (trim) text = text.Trim();
			if (text.Length <= maxLength) return text;
			suffix ??= "";
			return suffix.Length >= maxLength ? text.Substring(0, maxLength) : text.Substring(0, maxLength - suffix.Length) + suffix;
		}

		/// <summary>
		/// Null when the text is longer than maxLength.
		/// </summary>
		public static string IfNoLongerThan(this string text, int maxLength, bool trim = true)
		{
			if (text == null) return null;
			if (trim) text = text.Trim();
			return text.Length <= maxLength ? text : null;
		}

		/// <summary>
		/// Null unless the text is exactly length characters long.
		/// </summary>
		public static string IfLengthEquals(this string text, int length, bool trim = true)
		{
			if (text == null) return null;
			if (trim) text = text.Trim();
			return text.Length == length ? text : null;
		}

		public static string FormatString(this string format, params object[] args) => string.Format(CultureInfo.CurrentCulture, format, args);

		/// <summary>
		/// Adds the value behind the separator (a line break by default); an empty value adds
		/// nothing and empty text gives the value alone, addEmptyLine set or not.
		/// </summary>
		public static string Append(this string text, string value, string separator = null, bool addEmptyLine = false)
		{
			separator ??= Environment.NewLine;
			if (string.IsNullOrEmpty(value))
			{
				return text;
			}
			return string.IsNullOrEmpty(text) ? value : text + separator + value;
		}

		public static string Append(this string text, string value, bool addEmptyLine) => text.Append(value, null, addEmptyLine);

		/// <summary>
		/// Joins two words with a space; a missing word leaves the other alone.
		/// </summary>
		public static string AppendWord(this string text, string word) => text.Append(word, " ");

		public static string[] Split(this string text, string separator, StringSplitOptions options = StringSplitOptions.None) => text.Split(new[] { separator }, options);

		public static string[] Split(this string text, char separator, StringSplitOptions options) => text.Split(new[] { separator }, options);

		/// <summary>
		/// Like Substring, but an index or length past the end gives what there is, and a null
		/// length takes the rest.
		/// </summary>
		public static string Sub(this string text, int index, int? length = null)
		{
			if (text == null || index >= text.Length) return text == null ? null : "";
			var available = text.Length - index;
			return text.Substring(index, length.HasValue ? Math.Min(length.Value, available) : available);
		}

		public static string SubstringTrimWhiteSpace(this string text, int index, int? length) => text.Sub(index, length)?.Trim();

		/// <summary>
		/// Removes everything before the marker; inclusive also removes the marker. Without the
		/// marker the text is returned as it is.
		/// </summary>
		public static string TrimUntil(this string text, string marker, bool inclusive)
		{
			var index = text?.IndexOf(marker, StringComparison.Ordinal) ?? -1;
			if (index < 0) return text;
			return text.Substring(inclusive ? index + marker.Length : index);
		}

		public static string TrimEndOnce(this string text, string end, StringComparison comparison = StringComparison.Ordinal) =>
			text != null && !string.IsNullOrEmpty(end) && text.EndsWith(end, comparison) ? text.Substring(0, text.Length - end.Length) : text;

		public static string TrimStartOnce(this string text, string start, StringComparison comparison = StringComparison.Ordinal) =>
			text != null && !string.IsNullOrEmpty(start) && text.StartsWith(start, comparison) ? text.Substring(start.Length) : text;

		/// <summary>
		/// Removes the text from the start as often as it is there.
		/// </summary>
		public static string TrimStart(this string text, string start, StringComparison comparison = StringComparison.Ordinal)
		{
			if (text == null || string.IsNullOrEmpty(start)) return text;
			while (text.StartsWith(start, comparison)) text = text.Substring(start.Length);
			return text;
		}

		public static string TrimEnd(this string text, string end, StringComparison comparison = StringComparison.Ordinal)
		{
			if (text == null || string.IsNullOrEmpty(end)) return text;
			while (text.EndsWith(end, comparison)) text = text.Substring(0, text.Length - end.Length);
			return text;
		}

		/// <summary>
		/// Replaces each of the old values in turn.
		/// </summary>
		public static string Replace(this string text, IEnumerable<string> oldValues, string newValue) => oldValues.Aggregate(text, (t, o) => t?.Replace(o, newValue));

		public static string ReplaceLast(this string text, string oldValue, string newValue)
		{
			var index = text?.LastIndexOf(oldValue, StringComparison.Ordinal) ?? -1;
			return index < 0 ? text : text.Substring(0, index) + newValue + text.Substring(index + oldValue.Length);
		}

		public static string RemoveNonAlphaNumericCharacters(this string text) => text == null ? null : new string(text.Where(char.IsLetterOrDigit).ToArray());

		public static string TrimSafe(this string text) => text?.Trim();

		public static string ToLowerSafe(this string text) => text?.ToLowerInvariant();

		public static string ThrowIfNullOrWhiteSpace(this string text, string message) => string.IsNullOrWhiteSpace(text) ? throw new ArgumentException(message) : text;

		public static string EnsureEndsWith(this string text, char end) => text == null || text.EndsWith(end.ToString(), StringComparison.Ordinal) ? text : text + end;

		public static string EnsureStartsWith(this string text, string start) => text == null || text.StartsWith(start, StringComparison.Ordinal) ? text : start + text;

		/// <summary>
		/// Line breaks and tabs become single spaces.
		/// </summary>
		public static string ToSingleLine(this string text) => text == null ? null : Regex.Replace(text, @"\s*[\r\n]+\s*|\t", " ").Trim();

		/// <summary>
		/// Trims and folds every run of white space to one space.
		/// </summary>
		public static string TrimAndReplaceWhiteSpace(this string text) => text == null ? null : Regex.Replace(text.Trim(), @"\s+", " ");

		/// <summary>
		/// A line break becomes a blank, so the lines it parted stay apart.
		/// </summary>
		public static string RemoveControlCharacters(this string text, string replacement = "") =>
			text == null ? null : string.Concat(Regex.Replace(text, "\r\n|\n", " ").Select(c => char.IsControl(c) ? replacement : c.ToString()));

		public static string ReplaceFirst(this string text, string oldValue, string newValue, StringComparison comparison)
		{
			var index = text?.IndexOf(oldValue, comparison) ?? -1;
			return index < 0 ? text : text.Substring(0, index) + newValue + text.Substring(index + oldValue.Length);
		}

		/// <summary>
		/// Replaces until no match is left, so "a   b".ReplaceAll("  ", " ") gives "a b".
		/// </summary>
		public static string ReplaceAll(this string text, string oldValue, string newValue)
		{
			if (text == null || string.IsNullOrEmpty(oldValue) || newValue.Contains(oldValue)) return text?.Replace(oldValue, newValue);
			while (text.Contains(oldValue)) text = text.Replace(oldValue, newValue);
			return text;
		}

		/// <summary>
		/// Existing line breaks are kept; maxLength, when given, cuts a line into blocks of that
		/// length, each trimmed, as fixed-width records lay out their address lines.
		/// </summary>
		public static IEnumerable<string> SplitToLines(this string text, int? maxLength = null)
		{
			if (text == null) yield break;
			foreach (var line in text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
			{
				if (!maxLength.HasValue)
				{
					yield return line;
					continue;
				}
				for (var i = 0; i == 0 || i < line.Length; i += maxLength.Value) yield return line.Sub(i, maxLength.Value).Trim();
			}
		}

		/// <summary>
		/// "InterestNote" gives "Interest Note".
		/// </summary>
		public static string AddPascalSpaces(this string text)
		{
			if (string.IsNullOrEmpty(text)) return text;
			var builder = new StringBuilder(text.Length + 8);
			for (var i = 0; i < text.Length; i++)
			{
				if (i > 0 && char.IsUpper(text[i]) && (char.IsLower(text[i - 1]) || (i + 1 < text.Length && char.IsLower(text[i + 1]) && char.IsUpper(text[i - 1]))))
				{
					builder.Append(' ');
				}
				builder.Append(text[i]);
			}
			return builder.ToString();
		}

		// Numbers

		public static decimal ToDecimal(this string text) => text.ToDecimal(CultureInfo.CurrentCulture);

		public static decimal ToDecimal(this string text, IFormatProvider provider) => decimal.Parse(text?.Trim(), NumberStyles.Number, provider);

		/// <summary>
		/// A text that is not a number throws with the field's name in the message.
		/// </summary>
		public static decimal ToDecimal(this string text, IFormatProvider provider, string fieldName)
		{
			if (fieldName == null) return text.ToDecimal(provider);
			try
			{
				return text.ToDecimal(provider);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentNullException || e is OverflowException)
			{
				throw new FormatException($"{fieldName}: '{text}' is not a number", e);
			}
		}

		/// <summary>
		/// Blank text gives null.
		/// </summary>
		public static decimal? ToDecimalNullable(this string text) => text.ToDecimalNullable(CultureInfo.CurrentCulture);

		public static decimal? ToDecimalNullable(this string text, IFormatProvider provider) => string.IsNullOrWhiteSpace(text) ? (decimal?)null : text.ToDecimal(provider);

		public static short ToInt16(this string text) => short.Parse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);

		public static ushort ToUInt16(this string text) => ushort.Parse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);

		public static int ToInt32(this string text) => text.ToInt32(CultureInfo.CurrentCulture);

		public static int ToInt32(this string text, IFormatProvider provider) => int.Parse(text?.Trim(), NumberStyles.Integer, provider);

		public static int ToInt32InvariantCulture(this string text) => text.ToInt32(CultureInfo.InvariantCulture);

		public static int? ToInt32Nullable(this string text) => text.ToInt32Nullable(CultureInfo.CurrentCulture);

		public static int? ToInt32Nullable(this string text, IFormatProvider provider) => string.IsNullOrWhiteSpace(text) ? (int?)null : text.ToInt32(provider);

		/// <summary>
		/// The Safe forms give null (or zero) where the text is not a number, instead of throwing.
		/// </summary>
		public static int? ToInt32NullableSafe(this string text) => int.TryParse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : (int?)null;

		public static int ToInt32Safe(this string text) => text.ToInt32NullableSafe() ?? 0;

		public static long ToInt64(this string text) => long.Parse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);

		/// <summary>
		/// Blank text gives null; without throwOnFailure so does text that is not a number.
		/// </summary>
		public static long? ToInt64Nullable(this string text, bool throwOnFailure = true) =>
			string.IsNullOrWhiteSpace(text) ? (long?)null : throwOnFailure ? text.ToInt64() : text.ToInt64NullableSafe();

		public static long? ToInt64NullableSafe(this string text) => long.TryParse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : (long?)null;

		public static long? ToInt64Safe(this string text) => text.ToInt64NullableSafe();

		/// <summary>
		/// Accepts true/false, 1/0, yes/no, ja/nei and ja/nej in any case.
		/// </summary>
		public static bool ToBoolean(this string text) => text.ToBooleanNullable() ?? throw new FormatException($"'{text}' is not a boolean value");

		public static bool? ToBooleanNullable(this string text)
		{
			switch (text?.Trim().ToLowerInvariant())
			{
				case null:
				case "":
					return null;
				case "true":
				case "1":
				case "yes":
				case "y":
				case "ja":
				case "j":
					return true;
				case "false":
				case "0":
				case "no":
				case "n":
				case "nei":
				case "nej":
					return false;
				default:
					throw new FormatException($"'{text}' is not a boolean value");
			}
		}

		// Dates

		/// <summary>
		/// With a format the text must match it exactly; the culture defaults to the current one.
		/// </summary>
		public static DateTime ParseDate(this string text, IFormatProvider provider = null, string dateFormat = null) =>
			dateFormat == null ? DateTime.Parse(text?.Trim(), provider ?? CultureInfo.CurrentCulture) : text.ParseDateExact(dateFormat, provider);

		public static DateTime? ParseDateNullable(this string text, IFormatProvider provider = null, string dateFormat = null) =>
			string.IsNullOrWhiteSpace(text) ? (DateTime?)null : text.ParseDate(provider, dateFormat);

		public static DateTimeOffset ParseDateTimeOffset(this string text, IFormatProvider provider) => DateTimeOffset.Parse(text?.Trim(), provider);

		/// <summary>
		/// Parses with the given format; the culture defaults to the invariant one.
		/// </summary>
		public static DateTime ParseDateExact(this string text, string format, IFormatProvider provider = null, DateTimeStyles styles = DateTimeStyles.None) =>
			DateTime.ParseExact(text.Trim(), format, provider ?? CultureInfo.InvariantCulture, styles);

		public static DateTime? ParseDateExactNullable(this string text, string format, IFormatProvider provider = null) =>
			string.IsNullOrWhiteSpace(text) ? (DateTime?)null : text.ParseDateExact(format, provider);

		public static DateTime? TryParseDate(this string text, IFormatProvider provider = null, DateTimeStyles styles = DateTimeStyles.None) =>
			DateTime.TryParse(text?.Trim(), provider, styles, out var date) ? date : (DateTime?)null;

		// Other

		public static string HashSha256(this string text) => Encoding.UTF8.GetBytes(text ?? "").HashSha256();

		/// <summary>
		/// With defaultOnError, blank or unreadable JSON gives the default instead of an exception.
		/// </summary>
		public static T DeserializeJson<T>(this string json, bool defaultOnError = false)
		{
			if (!defaultOnError) return JsonConvert.DeserializeObject<T>(json);
			try
			{
				return string.IsNullOrWhiteSpace(json) ? default : JsonConvert.DeserializeObject<T>(json);
			}
			catch (JsonException)
			{
				return default;
			}
		}

		public static T DeserializeFile<T>(this string path)
		{
			using (var stream = File.OpenRead(path)) return (T)new System.Runtime.Serialization.DataContractSerializer(typeof(T)).ReadObject(stream);
		}

		/// <summary>
		/// True while another process holds the file open against the given access; a file that is not there is not
		/// locked.
		/// </summary>
		public static bool IsFileLocked(this string path, FileAccess access)
		{
			try
			{
				using (new FileStream(path, FileMode.Open, access, FileShare.None)) { }
				return false;
			}
			catch (IOException)
			{
				return File.Exists(path);
			}
		}

		public static string GetFileName(this string path) => Path.GetFileName(path);

		public static string AddQueryString(this string url, string name, string value)
		{
			if (value == null) return url;
			return url + (url.Contains("?") ? "&" : "?") + Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value);
		}

		/// <summary>
		/// The number of single-character edits that turn one text into the other.
		/// </summary>
		public static int LevenshteinDistance(this string text, string other)
		{
			text ??= "";
			other ??= "";
			var previous = Enumerable.Range(0, other.Length + 1).ToArray();
			for (var i = 1; i <= text.Length; i++)
			{
				var current = new int[other.Length + 1];
				current[0] = i;
				for (var j = 1; j <= other.Length; j++)
				{
					var cost = text[i - 1] == other[j - 1] ? 0 : 1;
					current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
				}
				previous = current;
			}
			return previous[other.Length];
		}
	}
}
