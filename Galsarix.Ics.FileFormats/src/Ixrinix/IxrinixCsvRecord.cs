/*
 * Base for semicolon-separated records configured with ';' and '"', whose dates use ddMMyy and
 * whose amounts may carry a minus sign anywhere in the field. GetAmount strips every '-' and
 * parses with the invariant culture.
 */
using System;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Ixrinix
{
    public abstract class IxrinixCsvRecord : CsvLine
    {
        protected IxrinixCsvRecord(int number, string line)
            : base(number, line, ";", ';', "\"")
        {
        }

        protected override string DateFormat
        {
            get { return "ddMMyy"; }
        }

        protected decimal? GetAmount(int index)
        {
            var raw = this[index];
            // A minus sign leading or trailing negates the value, so "12.50-" becomes -12.50. A
            // field that yields no value returns null.
            var sign = raw.Contains("-") ? -1m : 1m;
            var result = raw.Replace("-", "").ToDecimalNullable(CultureInfo.InvariantCulture);
            if (!result.HasValue)
                return null;
            return sign * result.Value;
        }

    }
}
