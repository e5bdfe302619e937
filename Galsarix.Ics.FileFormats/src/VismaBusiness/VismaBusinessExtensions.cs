/*
 * Merges the column names of a set of records into one header list, so every row can be written
 * against the same columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public static class VismaBusinessExtensions
    {
        public static string[] GetHeaders<T>(
            this IEnumerable<T> records)
            where T : VismaBusinessFileRecord
        {
            // Names that differ only in case collapse to the first spelling seen, because HashSet
            // keeps the existing entry when a duplicate is added.
            return new HashSet<string>(
                    records.SelectMany(r => r.GetColumns()),
                    StringComparer.InvariantCultureIgnoreCase)
                .ToArray();
        }
    }
}
