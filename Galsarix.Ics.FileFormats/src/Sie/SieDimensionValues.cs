/*
 * Groups dimension values into the brace-enclosed list that sits inside a #TRANS line.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    public class SieDimensionValues : SieElementBase
    {
        public SieDimensionValues(IEnumerable<SieDimensionValue> dimensionValues)
        {
            if (dimensionValues == null)
            {
                throw new ArgumentNullException(nameof(dimensionValues));
            }

            // Only the reference is stored, so the sequence is enumerated again each time ToString
            // runs.
            DimensionValues = dimensionValues;
        }

        public IEnumerable<SieDimensionValue> DimensionValues { get; set; }

        public override string ToString()
        {
            // Each value renders through its own ToString and is joined by single spaces, so two
            // values give {1 ABC 2 X} and an empty sequence gives {}.
            return "{" + string.Join(" ", DimensionValues) + "}";
        }
    }
}
