/*
 * Pairs a dimension definition with one object value and renders them as the dimension's number
 * followed by the value, spaced and quoted by WriteValues.
 */
using System;

namespace Galsarix.Ics.FileFormats.Sie
{
    public class SieDimensionValue : SieElementBase
    {
        public SieDimensionValue(SieDimensionNumberItem dimension, string value)
        {
            // Empty strings are rejected as well as null, and both are reported as
            // ArgumentNullException.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }

            Dimension = dimension ?? throw new ArgumentNullException(nameof(dimension));
            Value = value;
        }

        public SieDimensionNumberItem Dimension { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            // For example, dimension 1 with value ABC renders as 1 ABC, while the value A B
            // contains a space and renders as 1 "A B".
            return WriteValues(new[] { WriteLong(Dimension.Number), Value });
        }
    }
}
