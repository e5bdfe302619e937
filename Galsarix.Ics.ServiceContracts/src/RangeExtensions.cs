/*
 * Extension methods that split, subtract, convert and merge inclusive numeric ranges. Chunk cuts
 * one range into fixed-size pieces. ExcludeRanges copies the input ranges into a list and calls
 * TrySplitRange again and again: each pass removes one overlapping part and adds back the pieces
 * outside the exclusion, until a pass finds no overlap. RangeWith builds those replacement pieces
 * so that they keep the number format and newest date of the part they came from. Join collapses
 * many ranges into one span, and AsRange turns any IFormattedRange into a Range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.ServiceContracts
{
    public static class RangeExtensions
    {
        /// <summary>
        /// This is a lazy iterator, so the argument checks throw only on the first enumeration. An
        /// open start counts as 1 and an open end as int.MaxValue. For 1..10 with size 4 it yields
        /// 1-4, 5-8 and 9-10, and the last piece is clipped to the end.
        /// </summary>
        public static IEnumerable<Range> Chunk(this Range range, long subRangeSize)
        {
            if(range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }
            if(subRangeSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(subRangeSize));
            }
            long current = range.From ?? 1;
            long last = range.To ?? int.MaxValue;
            while(current <= last)
            {
                long currentLast = current + subRangeSize - 1;
                if(currentLast > last)
                {
                    currentLast = last;
                }
                yield return new Range(current, currentLast, range.NumberFormat);
                current = currentLast + 1;
            }
        }
        /// <summary>
        /// This is also lazy: nothing runs until enumeration, including the null checks and the
        /// splitting. The loop allows up to maxAttempts passes, and always at least one. Each pass
        /// resolves only one overlap, so an input that needs more passes ends in the exception,
        /// with the partial result in its message.
        /// </summary>
        public static IEnumerable<Range> ExcludeRanges(this IEnumerable<Range> ranges, IEnumerable<Range> rangesToExclude, int maxAttempts = 100)
        {
            if(ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }
            if(rangesToExclude == null)
            {
                throw new ArgumentNullException(nameof(rangesToExclude));
            }
            // Materialized once because TrySplitRange walks the exclusions again on every pass.
            IReadOnlyCollection<Range> excludeRanges = rangesToExclude.ToReadOnlyCollection();
            List<Range> outputRanges = new List<Range>();
            outputRanges.AddRange(ranges);
            bool worksWithinMaxAttempts;
            do
            {
                worksWithinMaxAttempts = TrySplitRange(outputRanges, excludeRanges);
            }
            while(!worksWithinMaxAttempts && --maxAttempts > 0);
            if(!worksWithinMaxAttempts)
            {
                throw new Exception($"Failed to get next ranges. Tried too many times. Final result: {outputRanges.ToRangesString()}");
            }
            foreach(var range in outputRanges)
            {
                yield return range;
            }
        }
        /// <summary>
        /// Returns null for null and the same instance when the input is already a Range. Otherwise
        /// it returns a new Range built from First, Last and NumberFormat.
        /// </summary>
        [return: NotNullIfNotNull("range")]
        public static Range AsRange(this IFormattedRange range)
        {
            if(range == null)
            {
                return null!;
            }
            if(range is Range r)
            {
                return r;
            }
            return new Range
            {
                From = range.First,
                To = range.Last,
                NumberFormat = range.NumberFormat,
            };
        }
        /// <summary>
        /// A null from becomes 1, while a null to stays open. The number format and NewestDate come
        /// from sourceRange.
        /// </summary>
        public static Range RangeWith(this Range sourceRange, long? from, long? to)
        {
            return new Range(from ?? 1, to, sourceRange.NumberFormat) { NewestDate = sourceRange.NewestDate };
        }
        /// <summary>
        /// Returns true only when no part in outputRanges overlaps any exclusion. On the first
        /// overlap it finds, it removes every part equal to that part, adds back whatever lies
        /// outside the exclusion and returns false at once, so the caller starts over on the
        /// changed list. For part 1-10 and exclusion 4-6 it leaves 1-3 and 7-10, and the next pass
        /// returns true.
        /// </summary>
        private static bool TrySplitRange(List<Range> outputRanges, IEnumerable<Range> excludeRanges)
        {
            foreach(var formattedExcludeRange in excludeRanges)
            {
                long excludeFrom = formattedExcludeRange.GetFrom();
                // An exclusion without an end reaches to long.MaxValue.
                long excludeTo = formattedExcludeRange.GetTo(long.MaxValue);
                // Iterates a deep copy because the branches below remove from and add to
                // outputRanges.
                foreach(var rangePart in outputRanges.DeepClone())
                {
                    bool excludeFromInPart = rangePart.InRange(excludeFrom);
                    bool excludeToInPart = rangePart.InRange(excludeTo);
                    // The comparisons are strict here: an exclusion that shares a boundary with
                    // the part is already caught by the InRange checks.
                    bool partInExcludeRange = excludeFrom < (rangePart.From ?? 1) && excludeTo > (rangePart.To ?? long.MaxValue);
                    if(excludeFromInPart || excludeToInPart || partInExcludeRange)
                    {
                        foreach(var containedRange in outputRanges.Where(r => r.Equals(rangePart)).ToReadOnlyList())
                        {
                            outputRanges.Remove(containedRange);
                        }
                    }
                    // A one-number part hit by the exclusion has already been removed, and nothing
                    // is added back for it.
                    if(rangePart.From == rangePart.To && excludeFromInPart)
                    {
                        // Exclude from single number
                        return false;
                    }
                    else if(excludeFromInPart && excludeToInPart)
                    {
                        if(excludeFrom > (rangePart.From ?? 1))
                        {
                            outputRanges.Add(rangePart.RangeWith(rangePart.From, excludeFrom - 1));
                        }
                        // The long.MaxValue check keeps excludeTo + 1 from overflowing when the
                        // exclusion is open-ended.
                        if(excludeTo != long.MaxValue && excludeTo < (rangePart.To ?? long.MaxValue))
                        {
                            outputRanges.Add(rangePart.RangeWith(excludeTo + 1, rangePart.To));
                        }
                        return false;
                    }
                    else if(excludeFromInPart)
                    {
                        if(excludeFrom > (rangePart.From ?? 1))
                        {
                            outputRanges.Add(rangePart.RangeWith(rangePart.From, excludeFrom - 1));
                        }
                        return false;
                    }
                    else if(excludeToInPart)
                    {
                        if(excludeTo < (rangePart.To ?? long.MaxValue))
                        {
                            outputRanges.Add(rangePart.RangeWith(excludeTo + 1, rangePart.To));
                        }
                        return false;
                    }
                    else if(partInExcludeRange)
                    {
                        // The exclusion covers the whole part, so nothing is added back.
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Returns one range from the lowest start to the highest end, so gaps between the inputs
        /// are covered. An open end counts as fallbackToValue, and ends below the start are
        /// ignored. For 3-5, 1-2 and 7-open with fallback 100, the result is 1-100. Empty input
        /// returns 1-open before fallbackToValue is checked. The result carries no number format.
        /// </summary>
        public static Range Join(this IEnumerable<IFormattedRange> ranges, long fallbackToValue = long.MaxValue)
        {
            if(ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }
            if(!ranges.Any())
            {
                return new Range(1, null);
            }
            if(fallbackToValue <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(fallbackToValue));
            }
            var joinableRanges = ranges.ToReadOnlyCollection().Select(r => r.AsRange()).WhereNotNull().ToReadOnlyCollection();
            var from = joinableRanges.Min(r => r.From.Max(1));
            var to = joinableRanges.Select(r => r.To ?? fallbackToValue).Where(t => t >= from).Max();
            return new Range(from, to);
        }
    }
}
