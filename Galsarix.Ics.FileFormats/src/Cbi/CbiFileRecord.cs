/*
 * Base for fixed-width CBI records: it exposes the record type held at positions 2–3 and static
 * helpers that turn six-digit date text into DateTime values. Subclasses read their fields by
 * position through GetField from RecordBase and can convert date fields through these helpers.
 */
namespace Galsarix.Ics.FileFormats.Cbi
{
    using Library;
    using System;
    using System.Globalization;

    public class CbiFileRecord : RecordBase
    {
        public CbiFileRecord(string record) : base(record)
        {
        }

        public CbiFileRecord(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        public CbiFileRecord(int length) : base(length)
        {
        }

        public string RecordType => GetField(2, 3);

        public static DateTime ShortDateStringAsDateTimeYearFirst(string dateString)
        {
            dateString = dateString.Trim();

            // The null format provider makes TryParseExact use the current culture, which also
            // decides the century of the two-digit year; any text not matching yyMMdd exactly
            // after trimming throws.
            if (!DateTime.TryParseExact(dateString, "yyMMdd", null, DateTimeStyles.None, out var result))
            {
                throw new Exception($"Could not parse date string. Format should be: ddMMyy or yyMMdd. Got: '{dateString}");
            }

            return result;
        }

        public static DateTime ShortDateStringAsDateTimeDayFirst(string dateString)
        {
            dateString = dateString.Trim();

            if (!DateTime.TryParseExact(dateString, "ddMMyy", null, DateTimeStyles.None, out var result))
            {
                throw new Exception($"Could not parse date string. Format should be: ddMMyy. Got: '{dateString}");
            }

            return result;
        }

        /// <summary>
        /// Lets subclasses parse a date field in place: it slices the field between start and end
        /// and reads it day first, so a blank or malformed field throws rather than yielding a
        /// default.
        /// </summary>
        protected DateTime ShortDateStringAsDateTime(int start, int end) => ShortDateStringAsDateTimeDayFirst(GetField(start, end));

        /// <summary>
        /// When IsNullOrEmpty reports true the result is null; any other text goes through the
        /// year-first parse, which throws on a malformed value.
        /// </summary>
        public static DateTime? ShortDateStringAsDateTimeYearFirstNullable(string dateString) => dateString.IsNullOrEmpty() ? (DateTime?)null : ShortDateStringAsDateTimeYearFirst(dateString);
    }
}
