/*
 * Extension methods over the ADO.NET interfaces that render a parameter's value as an inline SQL
 * literal, build SqlParameter objects and commands, and read typed column values from an
 * IDataRecord. The readers look a column up by name or ordinal and convert it, catching any
 * exception so that DBNull, a failed lookup or a bad conversion becomes null, or 0 for the
 * non-nullable readers, instead of throwing. The string helpers append query fragments
 * conditionally. TryExecuteScalar rethrows a failed scalar call with the command text and
 * parameters in the message. The methods share no state and need no call order.
 */
using Galsarix.Ics.Library;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Galsarix.Ics.Client.Sql
{
    public static class SqlExtensions
    {
        /// <summary>
        /// Renders the parameter value as a SQL literal for its DbType; text types double embedded
        /// single quotes, Date and DateTime values are quoted in an invariant format, while other
        /// date, Guid, binary and VarNumeric values are wrapped in quotes as their ToString output
        /// without escaping.
        /// </summary>
        public static string GetRawValue([NotNull] this IDbDataParameter dataParameter)
        {
            if (dataParameter == null)
            {
                throw new ArgumentNullException(nameof(dataParameter));
            }

            object value = dataParameter.Value;
            switch (dataParameter.DbType)
            {
                // Text types go through QuoteText, so an embedded quote is doubled inside the
                // literal.
                case DbType.AnsiString: return QuoteText(value);
                case DbType.Binary: return $"'{value}'";
                case DbType.Byte: return value.ToInt32().ToInvariantCultureString();
                // SQL bit literal; the direct cast needs the value to be a boxed bool.
                case DbType.Boolean: return (bool)value ? "1" : "0";
                // Currency, Decimal, Double and Single all pass through value.ToString() and then
                // decimal.Parse, so a double 1.5 becomes "1.5", then 1.5m, then the rendered
                // decimal.
                case DbType.Currency: return decimal.Parse(value.ToString()).ToInvariantCultureString();
                case DbType.Date: return QuoteDate(value, "yyyyMMdd");
                case DbType.DateTime: return QuoteDate(value, "yyyy-MM-ddTHH:mm:ss.fff");
                case DbType.Decimal: return decimal.Parse(value.ToString()).ToInvariantCultureString();
                case DbType.Double: return decimal.Parse(value.ToString()).ToInvariantCultureString();
                case DbType.Guid: return $"'{value}'";
                case DbType.Int16: return Convert.ToInt16(value).ToString();
                case DbType.Int32: return value.ToInt32().ToInvariantCultureString();
                // Int64 goes through the library's string ToInt64, not a direct Convert call.
                case DbType.Int64: return value.ToString().ToInt64().ToInvariantCultureString();
                // An Object parameter is emitted as the library's JSON rendering with Newtonsoft
                // indented formatting, with no surrounding quotes.
                case DbType.Object: return value.AsJson(Formatting.Indented);
                case DbType.SByte: return value.ToInt32().ToInvariantCultureString();
                case DbType.Single: return decimal.Parse(value.ToString()).ToInvariantCultureString();
                case DbType.String: return QuoteText(value);
                case DbType.Time: return $"'{value}'";
                case DbType.UInt16: return Convert.ToUInt16(value).ToString();
                case DbType.UInt32: return Convert.ToUInt32(value).ToString();
                case DbType.UInt64: return Convert.ToUInt64(value).ToString();
                case DbType.VarNumeric: return $"'{value}'";
                case DbType.AnsiStringFixedLength: return QuoteText(value);
                case DbType.StringFixedLength: return QuoteText(value);
                case DbType.Xml: return QuoteText(value);
                case DbType.DateTime2: return $"'{value}'";
                case DbType.DateTimeOffset: return $"'{value}'";
                // Every defined DbType member has a case above, so only a value cast outside the
                // enum reaches this throw.
                default: throw new Exception($"Unsupported DbType for parameter {dataParameter}");
            }
        }

        /// <summary>
        /// Wraps the value's text in single quotes and doubles each embedded quote, so O'Brien
        /// becomes 'O''Brien'; a null value yields two quotes with nothing between them.
        /// </summary>
        private static string QuoteText(object value)
        {
            return $"'{value?.ToString().Replace("'", "''")}'";
        }

        /// <summary>
        /// Only a boxed DateTime is formatted with the given pattern. Any other value, such as a
        /// string already holding a date, is quoted as its ToString output unchanged.
        /// </summary>
        private static string QuoteDate(object value, string format)
        {
            return value is DateTime dateTime
                ? $"'{dateTime.ToString(format, CultureInfo.InvariantCulture)}'"
                : $"'{value}'";
        }

        /// <summary>
        /// Always creates a SqlParameter, whatever provider owns the collection, and SqlParameter
        /// infers the parameter's type from the value.
        /// </summary>
        public static void AddWithValue(this IDataParameterCollection dataParameterCollection, string parameterName, object parameterValue)
        {
            dataParameterCollection.Add(new SqlParameter(parameterName, parameterValue));
        }

        /// <summary>
        /// Returns null for DBNull, a null value or any exception, including a failed column
        /// lookup. Otherwise it returns the value's text with surrounding whitespace trimmed.
        /// </summary>
        public static string ReadString(this IDataRecord record, string name)
        {
            try
            {
                var value = record[name];
                return value == DBNull.Value || value == null ? null : value.ToString().Trim();
            }
            catch
            {
                return null;
            }
        }

        public static byte[] ReadBytes(this IDataRecord record, string name)
        {
            try
            {
                // Checking DBNull first returns null for a null column instead of failing the
                // byte[] cast.
                if (record[name] == DBNull.Value)
                {
                    return null;
                }

                int ordinal = record.GetOrdinal(name);
                // A column that isn't binary makes this cast throw, which the catch turns into
                // null.
                return (byte[])record.GetValue(ordinal);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Ordinal variant of the name-based ReadString; any exception, such as an ordinal out of
        /// range, gives null.
        /// </summary>
        public static string ReadString(this IDataRecord record, int index)
        {
            try
            {
                var value = record[index];
                return value == DBNull.Value ? null : value.ToString().Trim();
            }
            catch
            {
                return null;
            }
        }

        public static int? ReadIntNullable(this IDataRecord record, string name)
        {
            try
            {
                // Convert.ToInt32 throws on DBNull, so a null column reads as null here rather
                // than 0.
                return Convert.ToInt32(record[name]);
            }
            catch
            {
                return null;
            }
        }

        public static int? ReadIntNullable(this IDataRecord record, int index)
        {
            try
            {
                return Convert.ToInt32(record[index]);
            }
            catch
            {
                return null;
            }
        }

        public static int ReadInt(this IDataRecord record, string name)
        {
            try
            {
                // Any failure, DBNull included, reads as 0, so a null column can't be told apart
                // from a stored zero.
                return Convert.ToInt32(record[name]);
            }
            catch
            {
                return 0;
            }
        }

        public static int ReadInt(this IDataRecord record, int index)
        {
            try
            {
                return Convert.ToInt32(record[index]);
            }
            catch
            {
                return 0;
            }
        }

        public static long ReadBigInt(this IDataRecord record, string name)
        {
            try
            {
                // Same fallback as ReadInt: DBNull or any conversion error gives 0.
                return Convert.ToInt64(record[name]);
            }
            catch
            {
                return 0;
            }
        }

        public static long ReadBigInt(this IDataRecord record, int index)
        {
            try
            {
                return Convert.ToInt64(record[index]);
            }
            catch
            {
                return 0;
            }
        }

        public static decimal? ReadDecimal(this IDataRecord record, string name)
        {
            try
            {
                var value = record[name];
                // DBNull and any value whose text is empty both map to null before conversion. For
                // example, an empty string column gives null instead of a FormatException.
                if (value == DBNull.Value || value.ToString().IsNullOrEmpty())
                {
                    return null;
                }

                return Convert.ToDecimal(value);
            }
            catch
            {
                return null;
            }
        }

        public static decimal? ReadDecimal(this IDataRecord record, int index)
        {
            try
            {
                var value = record[index];
                if (value == DBNull.Value || value.ToString().IsNullOrEmpty())
                {
                    return null;
                }

                return Convert.ToDecimal(value);
            }
            catch
            {
                return null;
            }
        }

        public static bool? ReadBoolean(this IDataRecord record, string name)
        {
            try
            {
                // Convert.ToBoolean accepts bools, numbers (nonzero is true) and the strings
                // "True"/"False". A string such as "1" throws here and falls through to the
                // numeric retry below.
                return Convert.ToBoolean(record[name]);
            }
            catch
            {
                try
                {
                    var value = record[name].ToInt32();
                    // After the library's ToInt32 conversion, 1 and -1 both count as true and 0 as
                    // false. Any other number, such as 2, gives null rather than true.
                    if (value == 1 || value == -1)
                    {
                        return true;
                    }
                    else if (value == 0)
                    {
                        return false;
                    }
                    return null;
                }
                catch
                {
                    return null;
                }
            }
        }

        [return: NotNull]
        public static string ToSqlInt32Nullable(this string num)
        {
            // The library's ToInt32Nullable decides what parses. When it gives null, the unquoted
            // SQL keyword NULL is returned so the result can be spliced straight into query text.
            return (num.ToInt32Nullable()?.ToInvariantCultureString()) ?? "NULL";
        }

        [return: NotNullIfNotNull("query")]
        public static string AddIfNotNullOrEmpty(this string query, string value, string queryToInsert)
        {
            // The value only gates the append; it isn't inserted itself, so queryToInsert must
            // already carry whatever it needs, such as a parameter placeholder.
            if (value.IsNotNullOrEmpty())
            {
                return query + queryToInsert;
            }
            return query;
        }

        [return: NotNullIfNotNull("query")]
        public static string AddIfNotNull(this string query, object value, string queryToInsert)
        {
            // Same as AddIfNotNullOrEmpty, except an empty string still counts as present and
            // appends the fragment.
            if (value != null)
            {
                return query + queryToInsert;
            }
            return query;
        }

        public static IDbCommand CreateCommand([NotNull] this IDbConnection connection, [MaybeNull] IDbTransaction transaction, [MaybeNull] string commandText)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            var command = connection.CreateCommand();
            // A null transaction leaves the command outside any transaction. A non-null one is
            // attached as given.
            command.Transaction = transaction;
            command.CommandText = commandText;
            return command;
        }

        public static object TryExecuteScalar(this IDbCommand command)
        {
            try
            {
                return command.ExecuteScalar();
            }
            catch (Exception exception)
            {
                // Builds a message with the command type, a blank line, then the command text.
                // Parameters are appended only for a SqlCommand that has any, one per line, as in
                // "@id (Int32 5)".
                var errorContext = $"Failed to execute scalar{Environment.NewLine}Command type: {command.CommandType}{Environment.NewLine}{Environment.NewLine}Command text: {command.CommandText}";
                if (command is SqlCommand sqlCommand && sqlCommand.Parameters != null && sqlCommand.Parameters.Count > 0)
                {
                    errorContext += $"{Environment.NewLine}{Environment.NewLine}Parameters: ";
                    foreach (var parameter in sqlCommand.Parameters.Cast<IDataParameter>())
                    {
                        errorContext += $"{Environment.NewLine}{parameter.ParameterName} ({parameter.DbType} {parameter.Value})";
                    }
                }
                // Despite the Try prefix this always rethrows, keeping the original exception as
                // the inner exception.
                throw new Exception(errorContext, exception);
            }
        }
    }
}
