using System;
using System.Collections.Generic;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.Library
{
    /// <summary>
    /// Two numbered items are the same when their numbers are; null equals only null.
    /// </summary>
    public class NumberComparer<T> : IEqualityComparer<T> where T : INumbered
    {
        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
                return x == null && y == null;

            return string.Equals(x.Number, y.Number, StringComparison.Ordinal);
        }

        public int GetHashCode(T obj) => obj?.Number?.GetHashCode() ?? 0;
    }
}
