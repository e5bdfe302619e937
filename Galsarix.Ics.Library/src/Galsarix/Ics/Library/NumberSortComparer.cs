using System;
using System.Collections.Generic;

namespace Galsarix.Ics.Library
{
    /// <summary>
    /// Sorts numbers kept as text by value: "9" before "10", "A2" before "A10". Runs of digits are
    /// compared as numbers and the rest as text, ignoring case; null comes first.
    /// </summary>
    public class NumberSortComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int startX = i, startY = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    var digitsX = x.Substring(startX, i - startX).TrimStart('0');
                    var digitsY = y.Substring(startY, j - startY).TrimStart('0');
                    if (digitsX.Length != digitsY.Length)
                        return digitsX.Length.CompareTo(digitsY.Length);
                    var result = string.CompareOrdinal(digitsX, digitsY);
                    if (result != 0)
                        return result;
                }
                else
                {
                    var result = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (result != 0)
                        return result;
                    i++;
                    j++;
                }
            }

            var lengthResult = (x.Length - i).CompareTo(y.Length - j);
            return lengthResult != 0 ? lengthResult : string.CompareOrdinal(x, y);
        }
    }
}
