/*
 * Helpers that build Range objects from plain numbers, numbered items, tuples and formatted
 * ranges. Two setters put a signed amount on a ledger transaction as either debit or credit. The
 * tuple overloads of AsRanges funnel into the triple form, which builds each Range with the chosen
 * RangeLastNumberMode and copies the newest date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.ServiceContracts
{
    public static class ServiceContractsExtensions
    {
        /// <summary>
        /// Widens each int to long and reuses the long overload.
        /// </summary>
        public static IEnumerable<Range> GetRanges(this IEnumerable<int> numbers) => GetRanges(numbers.Select(n => (long)n));

        public static IEnumerable<Range> GetRanges(this IEnumerable<long> numbers)
        {
            // Distinct drops repeated (first, last) pairs, and OrderBy sorts them by first and
            // then by last, using the tuple's default comparison.
            return numbers.GetRanges(i => i)
                          .Distinct()
                          .OrderBy(no => no)
                          .Select(t => new Range(t.first, t.last));
        }

        public static IReadOnlyCollection<Range> AsRanges<T>(this IEnumerable<(T from, T to)> tupleRanges, RangeLastNumberMode lastNumberMode = RangeLastNumberMode.LastForSingle)
            where T : INumberedFormatted
        {
            // Each pair gets a null newest date and then goes through the triple overload with the
            // same mode.
            return tupleRanges.Select(r => (r.from, r.to, (DateTime?)null)).AsRanges(lastNumberMode);
        }

        public static IReadOnlyCollection<Range> AsRanges<T>(this IEnumerable<(T from, T to, DateTime? newestDate)> tripleRanges)
            where T : INumberedFormatted
        {
            // Same as the next overload with LastForSingle chosen.
            return tripleRanges.AsRanges(RangeLastNumberMode.LastForSingle);
        }

        public static IReadOnlyCollection<Range> AsRanges<T>(this IEnumerable<(T from, T to, DateTime? newestDate)> tripleRanges, RangeLastNumberMode lastNumberMode)
             where T : INumberedFormatted
        {
            return tripleRanges.Select(triple => new Range(triple.from, triple.to, lastNumberMode) { NewestDate = triple.newestDate }).ToReadOnlyCollection();
        }

        public static IEnumerable<Range> AsRanges<T>(this IEnumerable<T> ranges)
            where T : IFormattedRange
        {
            // Unlike the other overloads, this one stays lazy instead of being materialized, and
            // it sets no NewestDate.
            return ranges.Select(r => new Range(r.First, r.Last, r.NumberFormat));
        }

        public static IEnumerable<Range> AsRanges(this IEnumerable<(string from, string to, DateTime? newestDate)> ranges, RangeLastNumberMode lastNumberMode = RangeLastNumberMode.LastForSingle)
        {
            // This overload passes its lastNumberMode argument on to each range.
            return ranges.Select(pair => new Range(new FormattedNumber(pair.from), new FormattedNumber(pair.to), lastNumberMode) { NewestDate = pair.newestDate }).ToReadOnlyCollection();
        }

        public static Range[] ToRangeArray<T>(this IEnumerable<T> items)
            where T : INumberedFormatted, IDated
        {
            return items.GetRanges(true).AsRanges(RangeLastNumberMode.LastForSingle).ToArray();
        }

        // Extensions for LedgerTransaction - ServiceContracts

        public static LedgerTransaction SetAmount(this LedgerTransaction transaction, decimal value)
        {
            // A negative value goes to Credit as its magnitude, and a zero or positive value goes
            // to Debit, with the other side set to 0. For example, -50 gives Credit 50 and Debit
            // 0, and 0 gives 0 on both sides. The same instance is returned so that calls can be
            // chained.
            if(value < 0)
            {
                transaction.Credit = -value;
                transaction.Debit = 0;
            }
            else
            {
                transaction.Credit = 0;
                transaction.Debit = value;
            }

            return transaction;
        }

        public static LedgerTransaction SetContraAmount(this LedgerTransaction transaction, decimal value)
        {
            // Negates the value first, so 50 ends up as Credit 50 and -50 as Debit 50.
            transaction.SetAmount(-value);

            return transaction;
        }
    }
}
