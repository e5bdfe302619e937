using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;

namespace Galsarix.Ics.Library
{
	public static class DictionaryExtensions
	{
		/// <summary>
		/// The value under the key, or the default when the key or the dictionary is missing.
		/// </summary>
		public static TValue TryGet<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key) =>
			dictionary != null && key != null && dictionary.TryGetValue(key, out var value) ? value : default;

		public static TValue TryGet<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
			dictionary != null && key != null && dictionary.TryGetValue(key, out var value) ? value : default;

		public static TValue TryGet<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) => ((IDictionary<TKey, TValue>)dictionary).TryGet(key);

		/// <summary>
		/// A key that is there already takes the pair's value.
		/// </summary>
		public static void Add<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, KeyValuePair<TKey, TValue> pair) => dictionary[pair.Key] = pair.Value;

		public static bool TryContainsKey<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key) => dictionary != null && key != null && dictionary.ContainsKey(key);

		public static decimal? TryGetDecimal(this IReadOnlyDictionary<string, string> dictionary, string key) => dictionary.TryGet(key).ToDecimalNullable(CultureInfo.InvariantCulture);

		public static bool IsNullOrEmpty<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary) => dictionary == null || dictionary.Count == 0;

		/// <summary>
		/// Sets the key in this dictionary, creating it when null, and returns it.
		/// </summary>
		public static Dictionary<string, string> AddOrCreate(this Dictionary<string, string> dictionary, string key, string value)
		{
			dictionary ??= new Dictionary<string, string>();
			dictionary[key] = value;
			return dictionary;
		}

		/// <summary>
		/// A read-only dictionary is copied first; the copy holds the key.
		/// </summary>
		public static Dictionary<string, string> AddOrCreate(this IReadOnlyDictionary<string, string> dictionary, string key, string value) =>
			(dictionary == null ? new Dictionary<string, string>() : ToDictionary(dictionary)).AddOrCreate(key, value);

		/// <summary>
		/// An immutable dictionary returns a new one that holds the key.
		/// </summary>
		public static ImmutableDictionary<string, string> AddOrCreate(this ImmutableDictionary<string, string> dictionary, string key, string value) =>
			(dictionary ?? ImmutableDictionary<string, string>.Empty).SetItem(key, value);

		public static Dictionary<string, string> AddOrCreateIfNotNullOrEmpty(this Dictionary<string, string> dictionary, string key, string value) =>
			string.IsNullOrEmpty(value) ? dictionary : dictionary.AddOrCreate(key, value);

		public static Dictionary<string, string> AddOrCreateIfNotNullOrEmpty(this IReadOnlyDictionary<string, string> dictionary, string key, string value) =>
			string.IsNullOrEmpty(value) ? dictionary as Dictionary<string, string> ?? ToDictionary(dictionary) : dictionary.AddOrCreate(key, value);

		private static Dictionary<string, string> ToDictionary(IReadOnlyDictionary<string, string> dictionary)
		{
			var copy = new Dictionary<string, string>();
			if (dictionary != null) foreach (var pair in dictionary) copy[pair.Key] = pair.Value;
			return copy;
		}
	}
}
