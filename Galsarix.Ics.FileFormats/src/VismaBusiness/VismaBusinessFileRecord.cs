/*
 * Holds one Visma Business file record as a map from column name to value, where keys compare
 * ignoring case and values are kept either as text or as typed objects (string, DateTime, int,
 * decimal). Derived record types read fields through the typed getters, which try the stored type
 * first and fall back to parsing the text form, and store fields through Set. Write and
 * GetDictionary turn every value back into text through GetAsString, so any other value type makes
 * them throw NotSupportedException. The parser builds records from key/value pairs, or from bare
 * column names for header lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public class VismaBusinessFileRecord : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Base constructor for derived record types; it starts with no values and no source
        /// position.
        /// </summary>
        protected VismaBusinessFileRecord(string method)
        {
            _method = method;
        }
        /// <summary>
        /// Copies the source position and every value with a non-blank key from another record,
        /// under a new method name.
        /// </summary>
        protected VismaBusinessFileRecord(string method, VismaBusinessFileRecord originalRecord)
            : this(method, originalRecord, originalRecord.SourceFileLineNumber, originalRecord.SourceFileIdentification)
        {
            SourceFileLineNumber = originalRecord.SourceFileLineNumber;
            SourceFileIdentification = originalRecord.SourceFileIdentification;
            foreach (var value in originalRecord.Where(v => !v.Key.IsNullOrWhiteSpace()))
            {
                _values.Add(value);
            }
        }
        /// <summary>
        /// Blank keys are dropped, and two keys that are equal ignoring case make Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        public VismaBusinessFileRecord(string method, IEnumerable<KeyValuePair<string, object>> values, int? lineNumber, string fileIdentification) 
            : this(method)
        {
            SourceFileLineNumber = lineNumber;
            SourceFileIdentification = fileIdentification;
            foreach (var value in values.Where(v => !v.Key.IsNullOrWhiteSpace()))
            {
                _values.Add(value);
            }
        }

        /// <summary>
        /// Used for header lines: each non-blank column name becomes both key and value, so reading
        /// a column returns its own name.
        /// </summary>
        public VismaBusinessFileRecord(string method, IEnumerable<string> values)
            : this(method)
        {
            foreach (var value in values.Where(v => !v.IsNullOrWhiteSpace()))
            {
                _values.Add(value, value);
            }
        }

        public int? SourceFileLineNumber { get; set; }
        public string SourceFileIdentification { get; }


        /// <summary>
        /// Reads the value as text through GetAsString, or null when the key is absent; setting
        /// stores the string as given and replaces any typed value.
        /// </summary>
        protected string this[string name]
        {
            get
            {
                if (_values.TryGetValue(name, out var value))
                {
                    return GetAsString(value);
                }
                return null;
            }
            set { Set(name, value); }
        }

        /// <summary>
        /// The index counts values in the order the dictionary enumerates them; an index past the
        /// end makes First throw InvalidOperationException.
        /// </summary>
        public string this[int index] => GetAsString(_values.Values.Where((v, i) => i == index).First());

        protected bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        /// <summary>
        /// Converts a stored value to file text: strings pass through, DateTime uses DateFormat,
        /// int gets no group separators, and decimal always gets two places with a point, so 12.5m
        /// becomes "12.50".
        /// </summary>
        private string GetAsString(object value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is string)
            {
                return value as string;
            }

            if (value is DateTime)
            {
                return ((DateTime)value).ToString(DateFormat);
            }

            if (value is int)
            {
                return ((int)value).ToString("0");
            }

            if (value is decimal)
            {
                return ((decimal)value).ToString("0.00", CultureInfo.InvariantCulture);
            }

            throw new NotSupportedException("Type " + value.GetType().Name + " not supported");
        }
        /// <summary>
        /// A missing key gives default(T), while a value of another type throws; the Get* helpers
        /// catch that throw and fall back to parsing text.
        /// </summary>
        protected T Get<T>(string name)
        {
            if (_values.TryGetValue(name, out var value))
            {
                if (value is T)
                {
                    return (T)value;
                }

                throw new Exception("Value of key " + name + " is of type " + value.GetType().Name + ", not " + typeof(T).Name);
            }

            return default(T);
        }

        protected T TryGet<T>(string name)
        {
            try
            {
                return Get<T>(name);
            }
            catch(Exception)
            {
                return default(T);
            }
        }
        protected IEnumerable<string> Keys => _values.Keys;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);
        private readonly string _method;
        /// <summary>
        /// Both GetAsString and GetDate use this pattern, so dates are read back in the same form
        /// they are written.
        /// </summary>
        protected virtual string DateFormat => "yyyyMMdd";
        /// <summary>
        /// Adds or overwrites, so unlike the constructors it does not throw on an existing key.
        /// </summary>
        protected void Set(string name, object value)
        {
            _values[name] = value;
        }

        /// <summary>
        /// A stored decimal is returned directly, and a missing key gives 0 from Get. Text is
        /// parsed with the invariant culture. If the text has no point and exactly one comma, that
        /// comma becomes the decimal mark, so "1234,50" becomes "1234.50" and then 1234.50. Empty
        /// text gives 0.
        /// </summary>
        protected decimal GetDecimal(string name)
        {
            try
            {
                return Get<decimal>(name);
            }
            catch (Exception)
            {
                var value = this[name];
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        var currencyDecimalSeparator = CultureInfo.InvariantCulture.NumberFormat.CurrencyDecimalSeparator;

                        if (!value.Contains(currencyDecimalSeparator))
                        {
                            if (value.Count(c => c == ',') == 1)
                            {
                                value =  value.Replace(currencyDecimalSeparator, "").Replace(",", currencyDecimalSeparator);
                            }
                        }

                        return decimal.Parse(value, CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex) { throw new Exception("Failed to parse '" + value + " as decimal", ex); }
                }

                return 0;
            }
        }

        /// <summary>
        /// Gives null for blank text or when IsNullOrDefault("0") holds, so a zero amount reads as
        /// null.
        /// </summary>
        protected decimal? GetDecimalNullable(string name)
        {
            if (!this[name].IsNullOrWhiteSpace() && !this[name].IsNullOrDefault("0"))
            {
                return GetDecimal(name);
            }
            return null;
        }

        /// <summary>
        /// A stored DateTime is returned as it is, and a missing key gives default(DateTime). Text
        /// is parsed exactly with DateFormat. Blank text rethrows the type-mismatch exception from
        /// Get.
        /// </summary>
        protected DateTime GetDate(string name)
        {
            try
            {
                return Get<DateTime>(name);
            }
            catch
            {
                var value = this[name]?.Trim();
                if (!string.IsNullOrEmpty(value))
                {
                    try { return DateTime.ParseExact(value, DateFormat, CultureInfo.InvariantCulture); }
                    catch (Exception ex) { throw new Exception("Failed to parse '" + value + " as DateTime", ex); }
                }
                throw;
            }
        }

        /// <summary>
        /// Text is passed to Convert.ToInt32 unless IsNullOrDefault("0") holds, in which case the
        /// result is 0. Only FormatException is wrapped; an OverflowException escapes unchanged.
        /// </summary>
        protected int GetInt32(string name)
        {
            try
            {
                return Get<int>(name);
            }
            catch (Exception)
            {
                var value = this[name];
                if (!value.IsNullOrDefault("0"))
                {
                    try { return Convert.ToInt32(value); }
                    catch (FormatException ex) { throw new Exception("Failed to parse '" + value + "' as Int32", ex); }
                }

                return 0;
            }
        }

        /// <summary>
        /// Both 0 and any failure become null.
        /// </summary>
        protected int? GetInt32Nullable(string name)
        {
            try
            {
                var value = GetInt32(name);
                if (value == 0)
                {
                    return null;
                }
                return value;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The fallback reads the raw value with Get&lt;string&gt;, so it recovers only when the
        /// stored value is text.
        /// </summary>
        protected long GetInt64(string name)
        {
            try
            {
                return Get<long>(name);
            }
            catch (Exception)
            {
                var value = Get<string>(name);
                if (!string.IsNullOrEmpty(value))
                {
                    try { return Convert.ToInt64(value); }
                    catch (FormatException ex) { throw new Exception("Failed to parse '" + value + "' as Int64", ex); }
                }

                return 0;
            }
        }
        /// <summary>
        /// A missing key still gives default(DateTime) from GetDate, not null.
        /// </summary>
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
        /// Strips leading zeros and surrounding spaces, so "00123 " becomes "123". With the flag
        /// set, a value of one character or fewer is only trimmed of spaces, so "0" stays "0" and
        /// does not become "".
        /// </summary>
        protected string GetAccountNumber(string fieldName, bool doNotTreatDebtorZeroAsNull)
        {
            var number = this[fieldName];

            if (number != null)
            {
                if (doNotTreatDebtorZeroAsNull && number.Length <= 1)
                {
                    return number.Trim(' ');
                }
                return number.TrimStart('0', ' ').TrimEnd(' ');
            }

            return null;
        }
        protected string Method => _method;
        
        /// <summary>
        /// Each derived record type must override this, because the base throws.
        /// </summary>
        public virtual string[] GetColumns()
        {
            throw new NotImplementedException("This must be implemented for each record type so each record in the list has the same columns");
        }

        /// <summary>
        /// Writes one line of quoted values, each followed by a space, in header order, and when
        /// asked first writes the line "@" + method + " (A, B)". Double quotes become single quotes
        /// and line breaks become ", ", which keeps each value inside one field on one line.
        /// </summary>
        public virtual void Write(TextWriter writer, string[] headers, bool writeHeader)
        {
            if (writeHeader)
            {
                writer.WriteLine("@" + _method + " (" + string.Join(", ", headers) + ")");
            }

            foreach (var header in headers)
            {
                var value = this[header] ?? string.Empty;
                value = value
                    .Trim()
                    .Replace("\"", "'")
                    .Replace("\r\n", "\n")
                    .Replace("\r", ", ")
                    .Replace("\n", ", ");
                writer.Write("\"{0}\" ", value);
            }
            writer.WriteLine();
        }
        /// <summary>
        /// Only the first record writes the header line, and every record uses the same columns
        /// array.
        /// </summary>
        public static void Write(TextWriter writer, string method, string[] columns, IEnumerable<VismaBusinessFileRecord> records)
        {
            foreach (var record in records.Select((r, i) => new { Record = r, Index = i }))
            {
                record.Record.Write(writer, columns, record.Index == 0);
            }
        }

        /// <summary>
        /// A null prefix concatenates as empty and leaves keys unchanged.
        /// </summary>
        public Dictionary<string, string> GetDictionary(string prefix = null)
        {
            return _values.ToDictionary(v => prefix + v.Key, v => GetAsString(v.Value));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
