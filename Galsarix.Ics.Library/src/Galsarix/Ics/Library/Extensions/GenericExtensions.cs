using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Galsarix.Ics.Library.Utilities.IO;
using Newtonsoft.Json;

namespace Galsarix.Ics.Library
{
	public static class GenericExtensions
	{
		/// <summary>
		/// The selected value, or the default when the object is null: debtor.TryGet(d => d.Name).
		/// </summary>
		public static TResult TryGet<T, TResult>(this T item, Func<T, TResult> selector) => item == null ? default : selector(item);

		/// <summary>
		/// Passes the object to the function: stream?.Let(Read).
		/// </summary>
		public static TResult Let<T, TResult>(this T item, Func<T, TResult> function) => function(item);

		/// <summary>
		/// Null when the value is null or equals the default given.
		/// </summary>
		public static T? IfNotNullOrDefault<T>(this T? value, T defaultValue) where T : struct =>
			value.HasValue && !EqualityComparer<T>.Default.Equals(value.Value, defaultValue) ? value : null;

		public static T? IfNotNullOrDefault<T>(this T? value, T? defaultValue) where T : struct =>
			value.HasValue && !EqualityComparer<T?>.Default.Equals(value, defaultValue) ? value : null;

		public static T? IfNotNullOrDefault<T>(this T value, T defaultValue) where T : struct => ((T?)value).IfNotNullOrDefault(defaultValue);

		public static T? GetValueOrDefault<T>(this T? value, T? defaultValue) where T : struct => value ?? defaultValue;

		public static bool IsNullOrDefault<T>(this T? value) where T : struct => !value.HasValue || EqualityComparer<T>.Default.Equals(value.Value, default);

		/// <summary>
		/// True when the value's text is exactly one of the texts given.
		/// </summary>
		public static bool EqualsAny(this object value, params string[] texts) => value != null && texts.Contains(value.ToString());

		/// <summary>
		/// Writes the object as DataContract XML; DeserializeFile reads it back without calling a constructor.
		/// </summary>
		public static void SerializeToFile(this object item, string path)
		{
			using (var stream = File.Create(path)) new DataContractSerializer(item.GetType()).WriteObject(stream, item);
		}

		public static string AsJson(this object item, Formatting formatting = Formatting.None) => JsonConvert.SerializeObject(item, formatting);

		/// <summary>
		/// Database values: DBNull and null give zero.
		/// </summary>
		public static int ToInt32(this object value) => value == null || value is DBNull ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);

		public static CultureInfo GetValueOrDefault(this CultureInfo culture, CultureInfo defaultValue) => culture ?? defaultValue;

		public static string Replace(this Guid guid, string oldValue, string newValue) => guid.ToString().Replace(oldValue, newValue);

		/// <summary>
		/// Waits for the task and gives its result, throwing its own exception rather than an
		/// AggregateException; a timeout that runs out throws TimeoutException.
		/// </summary>
		public static T WaitForResult<T>(this Task<T> task, TimeSpan? timeout = null)
		{
			if (timeout.HasValue && !task.Wait(timeout.Value)) throw new TimeoutException($"The task did not finish within {timeout.Value}");
			return task.GetAwaiter().GetResult();
		}

		public static void WaitForResult(this Task task, TimeSpan? timeout = null)
		{
			if (timeout.HasValue && !task.Wait(timeout.Value)) throw new TimeoutException($"The task did not finish within {timeout.Value}");
			task.GetAwaiter().GetResult();
		}

		/// <summary>
		/// Continues without the captured context.
		/// </summary>
		public static System.Runtime.CompilerServices.ConfiguredTaskAwaitable<T> ConfigureAwait<T>(this Task<T> task) => task.ConfigureAwait(false);

		public static System.Runtime.CompilerServices.ConfiguredTaskAwaitable ConfigureAwait(this Task task) => task.ConfigureAwait(false);

		/// <summary>
		/// The name with generic arguments written out: List&lt;String&gt;.
		/// </summary>
		public static string GetDisplayName(this Type type) =>
			!type.IsGenericType ? type.Name : type.Name.Substring(0, type.Name.IndexOf('`')) + "<" + string.Join(", ", type.GetGenericArguments().Select(GetDisplayName)) + ">";

		/// <summary>
		/// "Namespace.Type, Assembly", without version, culture and key, as configuration holds it.
		/// </summary>
		public static string GetUnversionedQualifiedName(this Type type) => type.FullName + ", " + type.Assembly.GetName().Name;

		/// <summary>
		/// A new instance by the parameterless constructor; null for a type that has none.
		/// </summary>
		public static object CreateInstance(this Type type) => type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;

		public static byte[] ToArray(this Stream stream) => StreamHelper.ToArray(stream);

		public static string BytesToString(this long bytes)
		{
			string[] units = { "B", "KB", "MB", "GB", "TB" };
			var size = (double)bytes;
			var unit = 0;
			while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
			{
				size /= 1024;
				unit++;
			}
			return size.ToString(unit == 0 ? "0" : "0.#", CultureInfo.InvariantCulture) + " " + units[unit];
		}

		/// <summary>
		/// The MIME type told by the file's first bytes; null when it is not known.
		/// </summary>
		public static string TryGetMimeType(this byte[] data)
		{
			bool StartsWith(params byte[] magic) => data != null && data.Length >= magic.Length && magic.Select((b, i) => data[i] == b).All(x => x);
			if (StartsWith(0x25, 0x50, 0x44, 0x46)) return "application/pdf";
			if (StartsWith(0x89, 0x50, 0x4E, 0x47)) return "image/png";
			if (StartsWith(0xFF, 0xD8, 0xFF)) return "image/jpeg";
			if (StartsWith(0x47, 0x49, 0x46, 0x38)) return "image/gif";
			if (StartsWith(0x49, 0x49, 0x2A, 0x00) || StartsWith(0x4D, 0x4D, 0x00, 0x2A)) return "image/tiff";
			if (StartsWith(0x50, 0x4B, 0x03, 0x04)) return "application/zip";
			if (StartsWith(0x3C, 0x3F, 0x78, 0x6D, 0x6C)) return "application/xml";
			return null;
		}
	}
}
