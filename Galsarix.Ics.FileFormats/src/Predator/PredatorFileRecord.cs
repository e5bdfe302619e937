/*
 * Base for fixed-width records that adds date and signed-amount encoding on top of RecordBase's
 * positional fields. Dates occupy eight positions in yyyyMMdd form. Amounts are one sign character
 * followed by the absolute value in hundredths.
 */
using System;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.Predator
{
    public abstract class PredatorFileRecord : RecordBase
    {
        protected const string DateFormat = "yyyyMMdd";

        protected PredatorFileRecord(int length) : base(length)
        {
        }

        protected PredatorFileRecord(Line line) : base(line)
        {
        }

        protected void SetInt32(int start, int end, int value)
        {
            SetInt32(start, end, value, true, value != 0);
        }

        protected DateTime? GetDateNullable(int start)
        {
            return TryGetDate(start, out var value) ? value : (DateTime?) null;
        }

        private bool TryGetDate(int start, out DateTime value)
        {
            // A null or empty date field means no date and is reported as false rather than being
            // treated as a parse failure.
            if (string.IsNullOrEmpty(GetField(start, start + DateFormat.Length - 1)))
            {
                value = DateTime.MinValue;
                return false;
            }

            // Parsing is exact and culture-invariant, so the field must be exactly eight digits in
            // year, month, day order; separators or other layouts fail.
            return DateTime.TryParseExact(GetField(start, start + DateFormat.Length - 1), DateFormat,
                CultureInfo.InvariantCulture, DateTimeStyles.None,
                out value);
        }

        protected DateTime GetDate(int start)
        {
            // Unlike GetDateNullable, a missing or unparseable date here is an error.
            return TryGetDate(start, out var value) ? value : throw new Exception("Failed to get date in position " + start);
        }

        protected void SetDate(int start, DateTime? value)
        {
            var fieldValue = value?.ToString(DateFormat, CultureInfo.InvariantCulture);
            SetField(start, start + DateFormat.Length - 1, fieldValue);
        }

        /// <summary>
        /// amount (two decimals without decimal delimiter). Minus sign is '-', positive sign is '0'.
        /// </summary>
        protected void SetDecimal(int start, int end, decimal? value)
        {
            if (value == null)
            {
                SetChar(start, ' '); // no sign for nulls
            }
            else if (value.Value < 0)
            {
                SetChar(start, '-');
            }
            else
            {
                SetChar(start, '0');
            }

            var padding = value != null ? '0' : ' ';
            // Example: -12.34 writes '-' at start, then "1234" padded with '0' up to end. A null
            // writes a blank sign and space padding. A value too wide for the field fails rather
            // than being cut.
            SetField(start + 1, end, value != null ? (Math.Abs(value.Value) * 100).ToString("0", CultureInfo.InvariantCulture) : null, true, FieldSizeExceededBehavior.Fail, padding);
        }

        /// <summary>
        /// amount (two decimals without decimal delimiter)
        /// </summary>
        protected override decimal GetDecimal(int start, int end)
        {
            // Reverses SetDecimal: the digits after the sign are divided by 100, and only a '-'
            // sign makes the result negative.
            var value = Convert.ToDecimal(GetField(start + 1, end), CultureInfo.InvariantCulture) / 100;
            return GetChar(start) == '-' ? -value : value;
        }

        protected override decimal? GetDecimalNullable(int start, int end)
        {
            // Leading zeros are trimmed before the test, so an all-zero field (a '0' sign with a
            // zero amount) reads as null rather than 0.
            return GetField(start, end).TrimStart('0').Length > 0 ? GetDecimal(start, end) : (decimal?) null;
        }
    }
}
