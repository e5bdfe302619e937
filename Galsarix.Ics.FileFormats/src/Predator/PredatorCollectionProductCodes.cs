/*
 * Maps each collection product to a one-letter code and back through one shared lookup table; both
 * directions throw NotSupportedException when no pair matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats.Predator
{
    public static class PredatorCollectionProductCodes
    {
        public static string ToStringValue(PredatorCollectionProduct product)
        {
            // The table holds nullable tuples so that FirstOrDefault returns null when nothing
            // matches, rather than a default tuple whose enum item could equal a real product.
            var value = Values.FirstOrDefault(v => v?.Item1 == product);
            if (!value.HasValue)
            {
                throw new System.NotSupportedException("Product not supported: " + product);
            }

            return value.Value.Item2;
        }

        public static PredatorCollectionProduct ToEnumValue(string code)
        {
            // Codes are compared by exact, case-sensitive string equality, so "F" gives
            // Precollection but "f" throws.
            var value = Values.FirstOrDefault(v => v?.Item2 == code);
            if (!value.HasValue)
            {
                throw new System.NotSupportedException("Product code not supported: " + code);
            }

            return value.Value.Item1;
        }

        private static readonly List<(PredatorCollectionProduct, string)?> Values = new List<(PredatorCollectionProduct, string)?>
        {
            (PredatorCollectionProduct.Collection, "I"),
            (PredatorCollectionProduct.Precollection, "F"),
            (PredatorCollectionProduct.Monitoring, "O")
        };
    }
}
