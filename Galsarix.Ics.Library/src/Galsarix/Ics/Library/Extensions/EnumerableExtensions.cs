using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Galsarix.Ics.Library
{
	public static class EnumerableExtensions
	{
		/// <summary>
		/// Null gives an empty collection.
		/// </summary>
		public static ICollection<T> ToCollection<T>(this IEnumerable<T> items) => items?.ToList() ?? new List<T>();

		/// <summary>
		/// Null gives an empty collection; the result cannot be changed through a cast.
		/// </summary>
		public static IReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> items) => items.ToReadOnlyList();

		public static IReadOnlyList<T> ToReadOnlyList<T>(this IEnumerable<T> items) => new ReadOnlyCollection<T>(items?.ToList() ?? new List<T>());

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

		public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> items) => !items.IsNullOrEmpty();

		public static bool IsNullOrEmpty<T>(this T[] items) => items == null || items.Length == 0;

		public static bool IsNotNullOrEmpty<T>(this T[] items) => !items.IsNullOrEmpty();

		public static bool IsNullOrEmpty(this IEnumerable items) => items == null || !items.GetEnumerator().MoveNext();

		public static bool IsNotNullOrEmpty(this IEnumerable items) => !items.IsNullOrEmpty();

		/// <summary>
		/// Joins the items' text with the separator; null items count as empty.
		/// </summary>
		public static string Implode<T>(this IEnumerable<T> items, string separator = "") => items == null ? null : string.Join(separator, items);

		/// <summary>
		/// Splits into chunks of at most size items, in order; no size gives one chunk of all.
		/// </summary>
		public static IEnumerable<ChunkEnumerable<T>> Chunk<T>(this IEnumerable<T> items, long? size)
		{
			if (size < 1) throw new ArgumentOutOfRangeException(nameof(size));
			var chunk = new List<T>();
			var index = 0L;
			foreach (var item in items)
			{
				chunk.Add(item);
				if (chunk.Count == size)
				{
					yield return new ChunkEnumerable<T>(chunk, index++);
					chunk = new List<T>();
				}
			}
			if (chunk.Count > 0 || index == 0) yield return new ChunkEnumerable<T>(chunk, index);
		}

		/// <summary>
		/// How many empty lines end the list.
		/// </summary>
		public static int GetTrailingEmptyLines(this IReadOnlyList<string> lines)
		{
			var count = 0;
			while (count < lines.Count && string.IsNullOrEmpty(lines[lines.Count - 1 - count])) count++;
			return count;
		}

		/// <summary>
		/// A deep copy: changing the copies leaves the originals alone.
		/// </summary>
		public static List<T> DeepClone<T>(this List<T> items) => ObjectCloner.DeepClone(items);

		/// <summary>
		/// The one item, or the default when there are none or several.
		/// </summary>
		public static T TrySingle<T>(this IEnumerable<T> items)
		{
			if (items == null) return default;
			using (var e = items.GetEnumerator())
			{
				if (!e.MoveNext()) return default;
				var single = e.Current;
				return e.MoveNext() ? default : single;
			}
		}

		public static T TrySingle<T>(this IEnumerable<T> items, Func<T, bool> predicate) => items == null ? default : items.Where(predicate).TrySingle();

		public static T TrySingleDistinct<T>(this IEnumerable<T> items) => items == null ? default : items.Distinct().TrySingle();

		public static TResult TrySelectSingleDistinct<T, TResult>(this IEnumerable<T> items, Func<T, TResult> selector) => items == null ? default : items.Select(selector).TrySingleDistinct();

		public static TResult TrySelectSingleDistinct<T, TResult>(this IEnumerable<T> items, Func<T, TResult> selector, IEqualityComparer<TResult> comparer) =>
			items == null ? default : items.Select(selector).Distinct(comparer).TrySingle();

		/// <summary>
		/// The one distinct non-blank text, or null when there are none or several.
		/// </summary>
		public static string TrySingleNotNullOrWhiteSpace(this IEnumerable<string> items) => items?.WhereNotNullOrWhiteSpace().Distinct().TrySingle();

		public static string TrySingleNotNullOrWhiteSpace<T>(this IEnumerable<T> items, Func<T, string> selector) => items?.Select(selector).TrySingleNotNullOrWhiteSpace();

		public static string TrySelectSingleDistinctWhereNotNullOrWhitespace<T>(this IEnumerable<T> items, Func<T, string> selector) => items.TrySingleNotNullOrWhiteSpace(selector);

		public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> items) => items.Where(i => i != null);

		public static IEnumerable<string> WhereNotNullOrEmpty(this IEnumerable<string> items) => items.Where(i => !string.IsNullOrEmpty(i));

		public static IEnumerable<string> WhereNotNullOrWhiteSpace(this IEnumerable<string> items) => items.Where(i => !string.IsNullOrWhiteSpace(i));

		/// <summary>
		/// The item at the index, or the default when the index is outside.
		/// </summary>
		public static T TryGet<T>(this IReadOnlyList<T> items, int index) => items != null && index >= 0 && index < items.Count ? items[index] : default;

		public static T TryGet<T>(this T[] items, int index) => ((IReadOnlyList<T>)items).TryGet(index);

		public static T TryGet<T>(this List<T> items, int index) => ((IReadOnlyList<T>)items).TryGet(index);

		/// <summary>
		/// The value that occurs most often; ties go to the one seen first.
		/// </summary>
		public static T MostFrequent<T>(this IEnumerable<T> items) => items.GroupBy(i => i).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();

		public static TResult MostFrequent<T, TResult>(this IEnumerable<T> items, Func<T, TResult> selector) => items.Select(selector).MostFrequent();

		public static T GetRandom<T>(this IEnumerable<T> items, Random random = null)
		{
			var list = items as IReadOnlyList<T> ?? items.ToList();
			return list[(random ?? new Random()).Next(list.Count)];
		}

		public static Queue<T> ToQueue<T>(this IEnumerable<T> items) => new Queue<T>(items);

		public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> items, int count)
		{
			var list = items.ToList();
			return list.Skip(Math.Max(0, list.Count - count));
		}

		/// <summary>
		/// Drops an item that equals the one before it.
		/// </summary>
		public static IEnumerable<T> RemoveAdjacentDuplicates<T>(this IEnumerable<T> items)
		{
			var first = true;
			T previous = default;
			foreach (var item in items)
			{
				if (first || !EqualityComparer<T>.Default.Equals(item, previous)) yield return item;
				previous = item;
				first = false;
			}
		}

		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (var item in items) collection.Add(item);
		}

		public static void AddRangeIfNotNull<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			if (items != null) collection.AddRange(items);
		}

		public static void AddIfNotNull<T>(this ICollection<T> collection, T item)
		{
			if (item != null) collection.Add(item);
		}

		/// <summary>
		/// A new array with the item added at the end; a null array gives one with the item alone.
		/// </summary>
		public static T[] AddArray<T>(this T[] items, params T[] newItems) => (items ?? Array.Empty<T>()).Concat(newItems).ToArray();

		/// <summary>
		/// The sequence with one more item at the end.
		/// </summary>
		public static IEnumerable<T> Concat<T>(this IEnumerable<T> items, T item) => Enumerable.Concat(items, new[] { item });

		/// <summary>
		/// Null gives an empty collection.
		/// </summary>
		public static T[] GetValueOrDefault<T>(this T[] items) => items ?? Array.Empty<T>();

		public static IReadOnlyCollection<T> GetValueOrDefault<T>(this IReadOnlyCollection<T> items) => items ?? Array.Empty<T>();

		/// <summary>
		/// Every item whose key is shared with another item.
		/// </summary>
		public static IEnumerable<T> GetDuplicates<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector) =>
			items.GroupBy(keySelector).Where(g => g.Count() > 1).SelectMany(g => g);

		public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs) => pairs.ToDictionary(p => p.Key, p => p.Value);

		/// <summary>
		/// With ignoreCase the keys are looked up without regard to case.
		/// </summary>
		public static Dictionary<string, TValue> ToDictionary<TValue>(this IEnumerable<KeyValuePair<string, TValue>> pairs, bool ignoreCase) =>
			pairs.ToDictionary(p => p.Key, p => p.Value, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);

		public static string HashSha256(this byte[] bytes)
		{
			using (var sha = System.Security.Cryptography.SHA256.Create())
			{
				return string.Concat(sha.ComputeHash(bytes ?? Array.Empty<byte>()).Select(b => b.ToString("x2")));
			}
		}
	}

	/// <summary>
	/// Imported by name with <c>using static</c>; no member is called through it.
	/// </summary>
	public static class DatedExtensions
	{
	}
}
