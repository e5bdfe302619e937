/*
 * Provides the helpers the SIE elements here use to turn amounts, dates, integers and value lists
 * into text. Amounts get two decimals and dates get year-month-day digits, both formatted with
 * SieDefinition.Culture. The nullable overloads pass null through, so an optional field becomes a
 * null entry. WriteValues then joins the entries with spaces and decides, entry by entry, whether
 * to wrap it in quotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Sie
{
    public abstract class SieElementBase
    {
        protected string WriteDecimal(decimal? amount)
        {
            // A null result is later written by WriteValues as the empty quoted field "", which
            // keeps the positions of later fields.
            if (amount != null)
            {
                return WriteDecimal(amount.Value);
            }

            return null;
        }

        protected string WriteDecimal(decimal amount)
        {
            // For example, 1234.5 becomes 1234.50, with the decimal separator taken from
            // SieDefinition.Culture.
            return amount.ToString("0.00", SieDefinition.Culture);
        }

        protected string WriteDate(DateTime? date)
        {
            if (date == null)
            {
                return null;
            }
            return WriteDate(date.Value);
        }

        protected string WriteDate(DateTime date)
        {
            // DateTime.MinValue counts as an unset date and throws instead of being written.
            if (date == DateTime.MinValue)
            {
                throw new ArgumentNullException(nameof(date));
            }
            // This yields eight digits (year, month, day) with no separators.
            return date.ToString("yyyyMMdd", SieDefinition.Culture);
        }

        protected string WriteLong(long? value)
        {
            if (value != null)
            {
                return WriteLong(value.Value);
            }
            return null;
        }

        protected string WriteLong(long value)
        {
            return value.ToString(SieDefinition.Culture);
        }

        protected string WriteValues(IEnumerable<object> values)
        {
            if (values == null) return null;

            var sb = new StringBuilder();

            // Each value is paired with its position so that a space goes only between entries.
            foreach (var entry in values.Select((v, i) => new { Value = v, Index = i }))
            {
                var value = entry.Value;

                if (entry.Index > 0) sb.Append(" ");

                var isDimensionValues = value is SieDimensionValues;
                // Only a SieField<string> can force quotes; every other entry is quoted based on
                // its text alone.
                var useQuotes = (value as SieField<string>)?.UseQuotes == true;
                var s = value.TryGet(a => a.ToString());

                // Dimension lists are never quoted, because their braces must stay bare. Any other
                // entry is quoted when quoting is forced, when its text is null or empty, or when
                // it contains a space or a double quote. For example, null gives "", A B gives "A
                // B", and a"b is written as "a\"b".
                if (!isDimensionValues && (useQuotes || string.IsNullOrEmpty(s) || s.Contains(" ") || s.Contains("\"")))
                {
                    sb.Append("\"" + value?.ToString()?.Replace("\"", "\\\"") + "\"");
                }
                else
                {
                    // Unquoted entries, including dimension lists, are appended through their own
                    // ToString.
                    sb.Append(value);
                }
            }

            return sb.ToString();
        }
    }
}
