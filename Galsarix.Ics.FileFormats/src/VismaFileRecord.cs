using Galsarix.Ics.Library;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
	/// <summary>
	/// Records in Visma files
	/// </summary>
	public class VismaFileRecord : IEnumerable<KeyValuePair<string, object>>
	{
		readonly string _method;
		/// <summary>
		/// Keys are compared without regard to case, so "Name" and "NAME" refer to the same value.
		/// </summary>
		readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		#region ctor
		/// <summary>
		/// Default ctor
		/// </summary>
		/// <param name="method"></param>
		public VismaFileRecord(string method)
		{
			_method = method;
		}

		/// <summary>
		/// Default ctor
		/// </summary>
		/// <param name="method"></param>
		/// <param name="values"></param>
		public VismaFileRecord(string method, IEnumerable<KeyValuePair<string, object>> values)
			: this(method)
		{
			foreach (var value in values)
				_values.Add(value);
		}

		/// <summary>
		/// Default ctor
		/// </summary>
		/// <param name="method"></param>
		/// <param name="values"></param>
		public VismaFileRecord(string method, IEnumerable<string> values)
			: this(method)
		{
			// Each string is stored as both key and value. A duplicate string throws.
			foreach (var value in values)
				_values.Add(value, value);
		}
		#endregion

		/// <summary>
		/// Indexer
		/// </summary>
		/// <param name="name">Name of key</param>
		/// <returns>Value</returns>
		protected string this[string name]
		{
			get
			{
                if (_values.TryGetValue(name, out var value))
					return GetAsString(value);
				return null;
			}
			set
			{
				Set(name, value);
			}
		}

        /// <summary>
        /// Indexer
        /// </summary>
        /// <param name="index">Index of value</param>
        /// <returns>Value</returns>
        public string this[int index]
        {
            get
            {
                // Walks the values in the order the dictionary enumerates them. An index out of
                // range throws from First.
                return GetAsString(_values.Values.Where((v, i) => i == index).First());
            }
        }

		/// <summary>
		/// Check if key exists
		/// </summary>
		/// <param name="key">Name of key</param>
		/// <returns>True if exists</returns>
		protected bool ContainsKey(string key)
		{
			return _values.ContainsKey(key);
		}

		private string GetAsString(object value)
		{
			if (value == null)
				return null;
			if (value is string)
				return value as string;
			if (value is DateTime)
				return ((DateTime)value).ToString(DateFormat);
			if (value is int)
				return ((int)value).ToString("0");
			if (value is decimal)
				return ((decimal)value).ToString("0.00", CultureInfo.InvariantCulture);

			// Only string, DateTime, int and decimal can be turned into text. Any other type
			// throws, and this includes long values read by GetInt64.
			throw new NotSupportedException("Type " + value.GetType().Name + " not supported");
		}

		/// <summary>
		/// Get value corresponding to key
		/// </summary>
		/// <typeparam name="T">Expected type of value</typeparam>
		/// <param name="name">Name of key</param>
		/// <returns>Value of key-value pair</returns>
		protected T Get<T>(string name)
		{
			object value;
			if (_values.TryGetValue(name, out value))
			{
				if (value is T)
					return (T)value;

				// The stored object has to be exactly of type T. A string "12" requested as int
				// throws here, and the typed getters below then fall back to parsing the text.
				throw new Exception("Value of key " + name + " is of type " + value.GetType().Name + ", not " + typeof(T).Name);
			}
			return default(T);
		}

		/// <summary>
		/// Get value corresponding to key. No exception is thrown if value is not found.
		/// </summary>
		/// <typeparam name="T">Expected type of value</typeparam>
		/// <param name="name">Name of key</param>
		/// <returns>Value of key-value pair</returns>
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

		/// <summary>
		/// Get list of all keys
		/// </summary>
		protected IEnumerable<string> Keys
		{
			get
			{
				return _values.Keys;
			}
		}

		/// <summary>
		/// Format for dates
		/// </summary>
		protected virtual string DateFormat
		{
			get { return "yyyyMMdd"; }
		}

		/// <summary>
		/// Add a key/value pair
		/// </summary>
		/// <param name="name">Name of key</param>
		/// <param name="value">Value</param>
		protected void Set(string name, object value)
		{
			_values[name] = value;
		}

		/// <summary>
		/// Get value of key as decimal
		/// </summary>
		/// <param name="name">Name of key</param>
		/// <returns>Value of key as decimal</returns>
		protected decimal GetDecimal(string name)
		{
			try
			{
				return Get<decimal>(name);
			}
			catch(Exception)
			{
				var result = this[name];
				if (!string.IsNullOrEmpty(result))
				{
					try
					{
						var decimalSeparator = CultureInfo.InvariantCulture.NumberFormat.CurrencyDecimalSeparator;
						// When the text has no '.', a comma followed by two or four digits is
						// treated as the decimal separator. For example "1234,50" becomes 1234.50
						// and "1,2500" becomes 1.2500. Any other commas are left for decimal.Parse
						// to handle as group separators.
						if (!result.Contains(decimalSeparator))
						{
							if (result.Length > 3 && result[result.Length - 3] == ',')
							{
								result = result.Replace(decimalSeparator, string.Empty).Replace(",", decimalSeparator);
							}
                            else if (result.Length > 5 && result[result.Length - 5] == ',')
                            {
                                result = result.Replace(decimalSeparator, string.Empty).Replace(",", decimalSeparator);
                            }

						}

						return decimal.Parse(result, CultureInfo.InvariantCulture);
					}
					catch(Exception ex)
					{
						throw new Exception("Failed to parse '" + result + " as decimal", ex);
					}
				}
				// A missing or empty value reads as 0.
				return 0;
			}
		}

        /// <summary>
        /// Get value of key as decimal
        /// </summary>
        /// <param name="name">Name of key</param>
        /// <returns>Value of key as decimal</returns>
        protected decimal? GetDecimalNullable(string name)
        {
            // Empty text and "0" both read as null, so a real zero can never be told apart from a
            // missing value here.
            if (this[name].IsNullOrWhiteSpace() || this[name].IsNullOrDefault("0"))
                return null;
            return GetDecimal(name);
        }

		/// <summary>
		/// Get value of key as DateTime
		/// </summary>
		/// <param name="name">Name of key</param>
		/// <returns>Value of key as DateTime</returns>
		protected DateTime GetDate(string name)
		{
			try
			{
				return Get<DateTime>(name);
			}
			catch
			{
				var result = this[name];
				if (!string.IsNullOrEmpty(result))
				{
					try
					{
						return DateTime.ParseExact(result, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
					}
					catch(Exception ex)
					{
						throw new Exception("Failed to parse '" + result + " as DateTime", ex);
					}
				}
				// Rethrows the original type mismatch when the text is empty. When the key is
				// missing, Get returns default(DateTime) and no exception is raised, so execution
				// never reaches this point.
				throw;
			}
		}

		/// <summary>
		/// Get value of key as Int32
		/// </summary>
		/// <param name="name">Name of key</param>
		/// <returns>Value of key as Int32</returns>
		protected int GetInt32(string name)
		{
			try
			{
				return Get<int>(name);
			}
			catch(Exception)
			{
				var result = this[name];
				if (!result.IsNullOrDefault("0"))
				{
					try
					{
						return Convert.ToInt32(result);
					}
					catch(FormatException ex)
					{
						throw new Exception("Failed to parse '" + result + "' as Int32", ex);
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Get value of key as Int32
		/// </summary>
		/// <param name="name">Name of key</param>
		/// <returns>Value of key as Int32</returns>
		protected int? GetInt32Nullable(string name)
		{
			try
			{
                var result = GetInt32(name);
                // Zero is reported as null, just like a missing or unparsable value.
                if (result == 0)
                    return null;
                return result;
			}
            catch (Exception)
            {
                return null;
            }
        }

		/// <summary>
		/// Get value of key as Int64
		/// </summary>
		/// <param name="name">Name of key</param>
		/// <returns>Value of key as Int64</returns>
		protected long GetInt64(string name)
		{
			try
			{
				return Get<long>(name);
			}
			catch(Exception)
			{
				// The text is read through Get<string>, so a value stored as another non-long type
				// throws again from here.
				var result = Get<string>(name);
				if (!string.IsNullOrEmpty(result))
				{
					try
					{
						return Convert.ToInt64(result);
					}
					catch(FormatException ex)
					{
						throw new Exception("Failed to parse '" + result + "' as Int64", ex);
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Get value of key as DateTime?
		/// </summary>
		/// <param name="name">Name of key</param>
		/// <returns>Value of key as DateTime? or null</returns>
		protected DateTime? GetDateTimeNullable(string name)
		{
			try
			{
				return GetDate(name);
			}
			catch(Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Get value of key as account number value
		/// </summary>
		/// <param name="fieldName">Name of key</param>
		/// <param name="doNotTreatDebtorZeroAsNull">Will not change to null if the string is zero.</param>
		/// <returns>Value of key as string</returns>
		protected string GetAccountNumber(string fieldName, bool doNotTreatDebtorZeroAsNull)
		{
			var value = this[fieldName];
			if (value != null)
			{
				// Leading zeros are stripped, which means "0" becomes empty. With
				// doNotTreatDebtorZeroAsNull set, a single character such as "0" is only trimmed
				// of spaces and is kept.
				if (doNotTreatDebtorZeroAsNull == false || value.Length > 1)
				{
					return value.TrimStart(new char[] { '0', ' ' }).TrimEnd(new char[] { ' ' });
				}
				else
				{
					return value.Trim(new char[] { ' ' });
				}
			}
			return null;
		}

        /// <summary>
        /// Method name associated with record
        /// </summary>
        protected string Method
		{
			get { return _method; }
		}

		/// <summary>
		/// Get names of values in record
		/// </summary>
		/// <returns>Names of all values</returns>
		public virtual string[] GetColumns()
		{
			// Subclasses must override this so that every record in a file writes the same columns
			// in the same order.
			throw new NotImplementedException("This must be implemented for each record type so each record in the list has the same columns");
		}

        /// <summary>
        /// Write this record
        /// </summary>
        /// <param name="writer">Writer to use</param>
        /// <param name="headers">Columns to write</param>
        /// <param name="writeHeader">Write header or just the columns</param>
        public virtual void Write(TextWriter writer, string[] headers, bool writeHeader)
		{
			var record = this;
			if (writeHeader)
			{
                // The header line names the method and the columns, and it is written only before
                // the first record.
                writer.WriteLine("@" + _method + " (" + string.Join(", ", headers) + ")");
			}
            foreach (var column in headers)
            {
                var value = record[column] ?? string.Empty;
                // Double quotes are turned into single quotes and line breaks into ", " so each
                // value stays inside its quotes on one line. A "\r\n" pair becomes a single ", ".
                value = value.Trim().Replace("\"", "'").Replace("\r\n","\n").Replace("\r", ", ").Replace("\n", ", ");
                writer.Write("\"{0}\" ", value);
            }
            writer.WriteLine();
		}

		/// <summary>
		/// Write a file from records in records
		/// </summary>
        /// <param name="writer">Writer to use</param>
        /// <param name="method">Name of method to write for each record</param>
		/// <param name="columns">Columns to write</param>
		/// <param name="records">Records to write</param>
        public static void Write(TextWriter writer, string method, string[] columns, IEnumerable<VismaFileRecord> records)
		{
			// Only the record at index 0 writes the header. The method parameter is not used,
			// because each record writes its own method.
			foreach (var p in records.Select((r, i) => new { Index = i, Record = r }))
				p.Record.Write(writer, columns, p.Index == 0);
		}

		/// <summary>
		/// Get a dictionary of all keys and values
		/// </summary>
		/// <param name="prefix">Optional prefix that will be added to all keys</param>
		/// <returns>A dictionary of all keys and values</returns>
		public Dictionary<string,string> GetDictionary(string prefix = null)
		{
			// An empty key, or two keys that become equal once prefixed, throws. A value that
			// cannot be turned into text throws as well.
			return _values.ToDictionary(v => prefix + v.Key, v => GetAsString(v.Value));
		}

		/// <summary>
		/// Get enumerator for values in record
		/// </summary>
		/// <returns>Enumerator</returns>
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			return _values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
