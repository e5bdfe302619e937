/*
 * Builds a SQL condition that limits a text column of formatted numbers to a numeric range by
 * string comparison. Dots, spaces and leading zeros are stripped from both the column value and
 * the bounds. The value must then have as many digits as the bounds, so equal-length digit strings
 * compare like numbers. An optional suffix taken from the number format must match the end of the
 * value.
 */
namespace Galsarix.Ics.Client.Sql
{
  using System;
  using System.Linq;
  using Contracts;
  using Library;
  using ServiceContracts;

  public class AlphaNumericSqlRangeFilterBuilder
  {
    private readonly string _column;

    public AlphaNumericSqlRangeFilterBuilder(string column) {
      _column = column;
      // Binary collation is on by default, so comparisons go by character code and not by culture
      // rules.
      Collate = true;
      LengthFunction = "LEN";
    }

    public bool Collate { get; set; }

    public string LengthFunction { get; set; }

    public string Get(Range range) {
      // No bounds gives null, meaning no filter; exactly one bound throws.
      if (!range.To.HasValue && !range.From.HasValue) {
        return null;
      }
      if (!(range.From.HasValue && range.To.HasValue)) {
        throw new ArgumentException("Both first and last must be either null or set.");
      }

      // The formatted bounds are stripped like the column below. Example: From 100 and To 250
      // both have 3 digits, as have "00100" and "00250"; 100 and 1000 would throw.
      var formattedFrom = range.GetFormattedFrom().Replace(".", "").Replace(" ", "").TrimStart('0');
      var formattedTo = range.GetFormattedTo().Replace(".", "").Replace(" ", "").TrimStart('0');
      var digits = formattedFrom.Length;
      if (formattedTo.Length != digits) {
        throw new System.ArgumentException("First and Last must be of same length (digits)");
      }

      var numberFormat = range.NumberFormat.GetValueOrDefault("{0}");
      if (!numberFormat.Contains("}") || !numberFormat.Contains("{")) {
        throw new Exception("Invalid number format " + range.NumberFormat);
      }

      // Text after the closing brace, e.g. "-A" in "{0}-A", is checked against the value's last
      // characters with RIGHT over the suffix length.
      var suffix = numberFormat.Substring(numberFormat.IndexOf("}", StringComparison.InvariantCulture) + 1);

      // Strips dots and spaces, turns zeros into spaces, trims from the left and turns spaces back
      // into zeros, which drops only leading zeros: "00.1 23" becomes "123".
      var valueExpression =
        "REPLACE(LTRIM(REPLACE(REPLACE(REPLACE(CAST({0} AS VARCHAR(20))" + (Collate ? " COLLATE Latin1_General_BIN" : null) + ", '.', ''), ' ', ''), '0', ' ')), ' ', '0')";
      
      var rangeExpression =
        valueExpression + " {1} '{2}'" + (Collate ? " COLLATE Latin1_General_BIN" : null);
      
      var fromFilter = range.From.HasValue ? string.Format(rangeExpression, _column, ">=", formattedFrom.Replace("'", "''")) : null;
      var toFilter = range.To.HasValue ? string.Format(rangeExpression, _column, "<=", formattedTo.Replace("'", "''")) : null;

      // Example for From 100, To 250 and format "{0}": LEN(value) = 3 AND value >= '100' AND value
      // <= '250', where value is the stripped column and LengthFunction supplies the length
      // function.
      return
        string.Format("{2}(" + valueExpression + ") = {1}", _column, digits, LengthFunction) +
        (suffix.Length > 0 ? Environment.NewLine + string.Format(" AND RIGHT(" + valueExpression + ", " + suffix.Length + ") = '{2}'", _column, digits, suffix.Replace("'", "''")) : "") +
        Environment.NewLine +
        " AND " +
        string.Join(" AND ", fromFilter, toFilter);
    }
  }
}
