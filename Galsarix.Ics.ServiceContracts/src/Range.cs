/*
 * Holds a numeric range with an optional number format and newest date, and is used in selections
 * and formatted for display. Constructors either take raw numbers or derive From, To and
 * NumberFormat from one or two numbered items; To stays null when both items are equal. Equality
 * compares format, From and To but not NewestDate. ToString hands the range to the
 * GetFormattedRange extension.
 */
using System;
using System.Runtime.Serialization;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class Range : IFormattedDatedRange, IFormattedRange
    {
        public Range()
        { }

        public Range(long? from, long? to)
        {
            From = from;
            To = to;
        }

        public Range(long? from, long? to, string numberFormat) : this(from, to)
        {
            NumberFormat = numberFormat;
        }

        /// <summary>
        /// Either item may be null. From comes from the first item, and To comes from the second
        /// only when the two items are not equal, so a single-item range has a null To. NewestDate
        /// is the second item's date, falling back to the first's. NumberFormat is derived only
        /// from the first item, so a null first item leaves it null.
        /// </summary>
        public Range(INumberedFormattedAndDated invoice1, INumberedFormattedAndDated invoice2)
        {
            if (invoice1 != null)
            {
                From = invoice1.Number;
            }

            if (invoice2 != null)
            {
                if (invoice1 == null || !Equals(invoice1, invoice2))
                {
                    To = invoice2.Number;
                }
            }

            NewestDate = invoice2?.Date ?? invoice1?.Date;

            if (invoice1 != null)
            {
                NumberFormat = invoice1.NumberFormatted.GetNumberFormat(invoice1.Number);
            }
        }

        /// <summary>
        /// Follows the same pattern without a date. With lastNumberMode Always, To is set even when
        /// the items are equal, and NumberFormat falls back to the second item. For example, items
        /// 5 and 5 give From 5 and To null under IfDifferent, but From 5 and To 5 under Always.
        /// </summary>
        public Range(INumberedFormatted item1, INumberedFormatted item2, RangeLastNumberMode lastNumberMode = RangeLastNumberMode.IfDifferent)
        {
            if (item1 != null)
            {
                From = item1.Number;
            }

            if (item2 != null)
            {
                if (lastNumberMode == RangeLastNumberMode.Always || item1 == null || ! Equals(item1, item2))
                {
                    To = item2.Number;
                }
            }

            if (item1 != null)
            {
                NumberFormat = item1.NumberFormatted.GetNumberFormat(item1.Number);
            }
            else if (item2 != null)
            {
                NumberFormat = item2.NumberFormatted.GetNumberFormat(item2.Number);
            }
        }

        [DataMember]
        public string NumberFormat { get; set; }

        [DataMember]
        public long? From { get; set; }

        [DataMember]
        public long? To { get; set; }

        [DataMember]
        public DateTime? NewestDate { get; set; }

        /// <summary>
        /// NewestDate is ignored, so ranges that differ only by date compare equal. NumberFormat is
        /// compared by string value.
        /// </summary>
        public bool Equals(Range other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            return Equals(other.NumberFormat, NumberFormat) && other.From.Equals(From) && other.To.Equals(To);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact type, so an instance of a subclass never equals a Range.
            if (obj.GetType() != typeof(Range)) return false;

            return Equals((Range)obj);
        }

        /// <summary>
        /// Hashes the same three fields Equals uses, so equal ranges get equal hashes. The
        /// arithmetic is 64-bit inside unchecked, so overflow wraps. A null From or To hashes like
        /// 0, and the final cast keeps only the low 32 bits.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (long)(NumberFormat != null ? NumberFormat.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ From.GetValueOrDefault();
                hashCode = (hashCode * 397) ^ To.GetValueOrDefault();
                return (int)hashCode;
            }
        }

        /// <summary>
        /// Maps First and Last onto From and To, so the range can be handled as an IFormattedRange.
        /// </summary>
        long? IFormattedRange.First => From;
        long? IFormattedRange.Last => To;

        public override string ToString()
        {
            return this.GetFormattedRange();
        }
    }
}
