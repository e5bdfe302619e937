/*
 * Lookup and update helpers over collections of string properties. Every helper matches keys by
 * exact, case-sensitive string equality.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.ServiceContracts
{
    public static class StringPropertyExtensions
    {
        public static bool ContainsKey(this IEnumerable<StringProperty> properties, string key)
        {
            return properties.Any(p => p.Key == key);
        }

        /// <summary>
        /// Always returns a new array and never adds to properties itself. A null collection gives
        /// a one-element array. When the key already exists, its Value is overwritten in place on
        /// the stored object, so holders of that collection see the change.
        /// </summary>
        public static T[] AddOrCreate<T>(this ICollection<T>? properties, [NotNull] T newProperty)
            where T : StringProperty
        {
            if(newProperty == null)
            {
                throw new ArgumentNullException(nameof(newProperty));
            }
            if(properties == null)
            {
                return new[] { newProperty };
            }
            // SingleOrDefault throws if the key occurs more than once.
            var property = properties.SingleOrDefault(p => p.Key == newProperty.Key);
            if(property != null)
            {
                property.Value = newProperty.Value;
                return properties.ToArray();
            }
            return properties.Concat(new[] { newProperty }).ToArray();
        }

        public static string? TryGet(this IEnumerable<StringProperty>? properties, string key)
        {
            // Returns null both when the key is missing and when its value is null. If the key
            // occurs more than once, the first match wins.
            return properties?.FirstOrDefault(p => p.Key == key)?.Value;
        }
    }
}
