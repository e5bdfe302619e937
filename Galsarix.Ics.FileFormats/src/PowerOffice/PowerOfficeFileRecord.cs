/*
 * Base class for every PowerOffice record: a section method name plus a case-insensitive
 * dictionary from column name to a typed value. Subclasses store values with Set or the string
 * indexer and read them back through typed getters. Those getters try the stored type first and
 * fall back to parsing the value's text, so a record can be built from objects or from file text.
 * GetValues and GetColumns expose the contents to the file writer, with values formatted as
 * strings through GetAsString.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Galsarix.Ics.FileFormats.PowerOffice
{
    public abstract class PowerOfficeFileRecord
    {
        private readonly string _method;
        /// <summary>
        /// Case-insensitive keys mean "CustomerNo" and "customerno" refer to the same column.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        protected PowerOfficeFileRecord(string method)
        {
            _method = method;
        }
        /// <summary>
        /// Uses Dictionary.Add, so duplicate keys in the input, compared case-insensitively, throw
        /// ArgumentException.
        /// </summary>
        protected PowerOfficeFileRecord(string method, IEnumerable<KeyValuePair<string, object>> values) : this(method)
        {
            foreach (var value in values)
                _values.Add(value);
        }
        /// <summary>
        /// Each string becomes both key and value; duplicates throw in the same way.
        /// </summary>
        protected PowerOfficeFileRecord(string method, IEnumerable<string> values) : this(method)
        {
            foreach (var value in values)
                _values.Add(value, value);
        }
        public string Method => _method;
        /// <summary>
        /// Returns null for an absent key. Setting stores the string itself, replacing any earlier
        /// typed value.
        /// </summary>
        protected string this[string name] { get { return _values.TryGetValue(name, out var value) ? GetAsString(value) : null; } set => Set(name, value); }
        /// <summary>
        /// Returns the index-th value in dictionary enumeration order; an index past the end throws
        /// InvalidOperationException from First.
        /// </summary>
        public string this[int index] => GetAsString(_values.Values.Where((v, i) => i == index).First());
        protected bool ContainsKey(string key) => _values.ContainsKey(key);
        public Dictionary<string, string> GetValues()
            => _values.Select(v => new KeyValuePair<string, string>(v.Key, GetAsString(v.Value))).ToDictionary(false);
        /// <summary>
        /// Formats a stored value for output. Decimals always use two places with a dot, so 1234.5
        /// becomes "1234.50". Enums are written as their integer value. Bool and any other unlisted
        /// type throw NotSupportedException.
        /// </summary>
        private string GetAsString(object value)
        {
            if (value == null)
                return null;
            else if (value is string)
                return (string)value;
            else if (value is DateTime)
                return ((DateTime)value).ToString(DateFormat);
            else if (value is int)
                return ((int)value).ToString("0");
            else if (value is long)
                return ((long)value).ToString("0");
            else if (value is decimal)
                return ((decimal)value).ToString("0.00", CultureInfo.InvariantCulture);
            else if (value is Enum)
                return ((int)Enum.Parse(value.GetType(), value.ToString(), true)).ToString();
            else
                throw new NotSupportedException($"Type {value.GetType().Name} not supported");
        }
        /// <summary>
        /// An absent key returns default(T). A present value of another type throws, and the typed
        /// getters below rely on that throw to fall back to parsing the value's string form.
        /// </summary>
        protected T Get<T>(string name)
        {
            if (_values.TryGetValue(name, out var value))
            {
                if (value is T)
                    return (T)value;
                else
                    throw new Exception($"Value of key {name} is of type {value.GetType().Name}, not {typeof(T).Name}");
            }
            return default(T);
        }
        protected T TryGet<T>(string name)
        {
            try
            {
                return Get<T>(name);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
        protected IEnumerable<string> Keys => _values.Keys;
        /// <summary>
        /// Used both to write DateTime values and to parse them back in GetDate, so an override
        /// changes both directions.
        /// </summary>
        protected virtual string DateFormat => "ddMMyyyy";
        protected void Set(string name, object value)
        {
            _values[name] = value;
        }
        /// <summary>
        /// A stored decimal is returned as is; a string is parsed with the invariant culture, so
        /// "12.50" works but "12,50" does not. An absent key gives 0 through Get. Empty text
        /// rethrows the original type error.
        /// </summary>
        protected decimal GetDecimal(string name)
        {
            try { return Get<decimal>(name); }
            catch (Exception)
            {
                var v = this[name];
                if (!string.IsNullOrEmpty(v))
                {
                    try
                    {
                        return (decimal.Parse(v, CultureInfo.InvariantCulture));
                    }
                    catch (Exception exception)
                    {
                        throw new Exception($"Failed to parse '{v} as decimal", exception);
                    }
                }
                throw;
            }
        }
        /// <summary>
        /// Same pattern as GetDecimal, but the text must match DateFormat exactly; an absent key
        /// returns DateTime.MinValue.
        /// </summary>
        protected DateTime GetDate(string name)
        {
            try { return Get<DateTime>(name); }
            catch
            {
                var v = this[name];
                if (!string.IsNullOrEmpty(v))
                {
                    try
                    {
                        return (DateTime.ParseExact(v, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None));
                    }
                    catch (Exception exception)
                    {
                        throw new Exception($"Failed to parse '{v} as DateTime", exception);
                    }
                }
                throw;
            }
        }
        /// <summary>
        /// Text is converted with Convert.ToInt32, and blank text gives 0. Only FormatException is
        /// wrapped, so text too large for an int surfaces as OverflowException.
        /// </summary>
        protected int GetInt32(string name)
        {
            try { return Get<int>(name); }
            catch (Exception)
            {
                var v = this[name];
                if (!v.IsNullOrWhiteSpace())
                {
                    try { return Convert.ToInt32(v); }
                    catch (FormatException exception) { throw new Exception($"Failed to parse '{v}' as Int32", exception); }
                }
                return 0;
            }
        }
        /// <summary>
        /// Maps 0 and any failure to null, so a genuine zero cannot be told apart from a missing
        /// value.
        /// </summary>
        protected int? GetInt32Nullable(string name)
        {
            try
            {
                var v = GetInt32(name);
                return v == 0 ? null : (int?)v;
            }
            catch (Exception) { return null; }
        }
        /// <summary>
        /// The fallback reads the value as a string, so a value stored as another type, such as a
        /// boxed int, makes Get&lt;string&gt; throw instead of converting.
        /// </summary>
        protected long GetInt64(string name)
        {
            try { return Get<long>(name); }
            catch (Exception)
            {
                var v = Get<string>(name);
                if (!string.IsNullOrEmpty(v))
                {
                    try { return Convert.ToInt64(v); }
                    catch (FormatException exception) { throw new Exception($"Failed to parse '{v}' as Int64", exception); }
                }
                return 0;
            }
        }
        /// <summary>
        /// A boxed long matches long?, so stored longs return directly; an absent key or empty text
        /// gives null.
        /// </summary>
        protected long? GetInt64Nullable(string name)
        {
            try { return Get<long?>(name); }
            catch (Exception)
            {
                var v = Get<string>(name);
                if (!string.IsNullOrEmpty(v))
                {
                    try { return Convert.ToInt64(v); }
                    catch (FormatException exception) { throw new Exception($"Failed to parse '{v}' as Int64", exception); }
                }
                return null;
            }
        }
        protected DateTime? GetDateTimeNullable(string name)
        {
            try
            {
                return GetDate(name);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Falls back to Convert.ToBoolean on the text: "true" or "False" parse, null gives false,
        /// and any other text throws FormatException.
        /// </summary>
        protected bool GetBoolean(string name)
        {
            try { return Get<bool>(name); }
            catch (Exception) { return Convert.ToBoolean(this[name]); }
        }
        /// <summary>
        /// By default the columns are just the stored keys; subclasses may override this to fix the
        /// order.
        /// </summary>
        public virtual string[] GetColumns() => Keys.ToArray();
    }
}
