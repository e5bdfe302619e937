using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Specifies which fiscal year is being referred to, which date the year starts and which date the year ends.
    /// </summary>
    public class SieFinancialYearItem : SieValuesItem
    {
        public SieFinancialYearItem(int number, DateTime start, DateTime end)
        {
            YearNumber = number;
            YearStart = start;
            YearEnd = end;
        }

        public override string Label => "RAR";

        public int YearNumber { get; set; }
        public DateTime YearStart { get; set; }
        public DateTime YearEnd { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                // The year number is written as a bare integer, e.g. 0 for the current year and -1
                // for the previous one.
                yield return YearNumber.ToString(SieDefinition.Culture);
                // Start and end must be real dates; DateTime.MinValue throws in WriteDate.
                yield return WriteDate(YearStart);
                yield return WriteDate(YearEnd);
            }
        }
    }
}
