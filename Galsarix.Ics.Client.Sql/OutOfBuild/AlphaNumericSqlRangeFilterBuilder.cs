/*
 * Builds a SQL condition that limits a text column to a numeric range, comparing values as strings
 * after stripping spaces and leading zeros on both the column and the bounds. Get checks the
 * bounds and the number format, and a shared SQL expression does the stripping. It then ANDs
 * together a length test, an optional suffix test and the two bound comparisons.
 */
using System;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using IFormattedRange = Galsarix.Ics.Contracts.IFormattedRange;

namespace Galsarix.Ics.Client.Sql
{
    public class AlphaNumericSqlRangeFilterBuilder
    {
        /// <summary>
        /// Column expression inserted verbatim into each generated SQL fragment.
        /// </summary>
        private readonly string _column;

        public AlphaNumericSqlRangeFilterBuilder(string column)
        {
            // Defaults: binary collation on, and LEN as the SQL function used in the length test.
            _column = column;
            Collate = true;
            LengthFunction = "LEN";
        }

        public bool Collate { get; set; }

        public string LengthFunction { get; set; }

        /// <summary>
        /// Returns null when neither bound is set and throws when only one is set, so a non-null
        /// result always has both bound comparisons.
        /// </summary>
        public string Get(Range range)
        {
            if (!range.To.HasValue && !range.From.HasValue)
            {
                return null;
            }
            if (!(range.From.HasValue && range.To.HasValue))
            {
                throw new ArgumentException("Both first and last must be either null or set.");
            }
            // The bounds are stripped like the column, and the length check only works if both
            // stripped bounds share one width, e.g. "00100" and "00999" both give 3.
            var formattedFrom = range.GetFormattedFrom().Replace(" ", "").TrimStart('0');
            var formattedTo = range.GetFormattedTo().Replace(" ", "").TrimStart('0');
            var digits = formattedFrom.Length;
            if (formattedTo.Length != digits)
            {
                throw new ArgumentException("First and Last must be of same length (digits)");
            }
            // Without a NumberFormat the format is "{0}", which gives an empty suffix and skips
            // the RIGHT() test.
            var numberFormat = range.NumberFormat.GetValueOrDefault("{0}");
            if (!(numberFormat.Contains("}") && numberFormat.Contains("{")))
            {
                throw new Exception("Invalid number format " + range.NumberFormat);
            }
            // The suffix is the text after the first closing brace, e.g. "{0}AB" gives "AB", which
            // must end the stripped column value.
            var suffix = numberFormat.Substring(numberFormat.IndexOf("}", StringComparison.InvariantCulture) + 1);
            // Strips leading zeros in SQL: after spaces are removed, zeros become spaces, LTRIM
            // drops the leading ones and the rest turn back into zeros, e.g. '00120' becomes '  12
            // ', then '12 ', then '120'.
            var baseExpression = @"REPLACE(LTRIM(REPLACE(REPLACE(CAST({0} AS VARCHAR(20))" + (Collate ? " COLLATE Latin1_General_BIN" : null) + ", ' ', ''), '0', ' ')), ' ', '0')";
            var formatted = baseExpression + " {1} '{2}'" + (Collate ? " COLLATE Latin1_General_BIN" : null);
            var filterFrom = range.From.HasValue ? String.Format(formatted, _column, ">=", formattedFrom.Replace("'", "''")) : null;
            var filterTo = range.To.HasValue ? String.Format(formatted, _column, "<=", formattedTo.Replace("'", "''")) : null;
            // The comparisons are textual, so the length test is what makes them numeric: with
            // width 3, '120' >= '100' holds as text exactly when it does as a number.
            return String.Format("{2}(" + baseExpression + ") = {1}", _column, digits, LengthFunction)
                + (suffix.Length > 0 ? Environment.NewLine + String.Format(" AND RIGHT(" + baseExpression + ", " + suffix.Length + ") = '{2}'", _column, digits, suffix.Replace("'", "''")) : "")
                + Environment.NewLine + " AND " + String.Join(" AND ", new[] { filterFrom, filterTo });
        }
    }
}
