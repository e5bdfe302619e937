using System;
using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.Model
{
    public static class FiscalYear
    {
        /// <summary>
        /// The first day of the fiscal year that holds the date. The fiscal year starts on the
        /// first of startMonth (January when not given): with startMonth 7, 2024-03-10 lies in
        /// the year that started 2023-07-01.
        /// </summary>
        public static DateTime GetFiscalYearStart(DateTime date, int? startMonth)
        {
            var month = startMonth ?? 1;
            if (month < 1 || month > 12)
                throw new ArgumentOutOfRangeException(nameof(startMonth), startMonth, "The start month must be 1 to 12");

            var year = date.Month >= month ? date.Year : date.Year - 1;
            return new DateTime(year, month, 1);
        }

        /// <summary>
        /// The items grouped by the fiscal year of their dates, each group keyed by its year's
        /// first day.
        /// </summary>
        public static IEnumerable<IGrouping<DateTime, T>> GroupByFiscalYear<T>(IEnumerable<(DateTime date, T item)> items, int? startMonth)
            => items.GroupBy(i => GetFiscalYearStart(i.date, startMonth), i => i.item);
    }
}
