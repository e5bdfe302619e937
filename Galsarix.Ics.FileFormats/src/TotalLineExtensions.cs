using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    public static class TotalLineExtensions
    {
        /// <summary>
        /// Sums the total amount of the totallines.
        /// </summary>
        /// <param name="totals">All totallines</param>
        /// <returns>Total amount of all totallines</returns>
        public static decimal Sum(this IEnumerable<ITotalLine> totals)
        {
            // An empty sequence gives 0.
            return totals.Sum(t => t.Sum());
        }

        /// <summary>
        /// Missing parts count as zero, so a line with only NetAmount 100 and Rounding 0.4 sums to
        /// 100.4.
        /// </summary>
        public static decimal Sum(this ITotalLine total)
        {
            return total.NetAmount.GetValueOrDefault() + total.VatAmount.GetValueOrDefault() + total.Rounding.GetValueOrDefault();
        }

    }
}
