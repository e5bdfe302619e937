/*
 * Defines the key/value property type attached to ledger transactions, plus extension methods that
 * build these properties and append them to collections. Add and AddOrCreate wrap a key and value
 * in a new LedgerTransactionProperty and pass it on. The AddIf variants filter on the value and
 * return the same list, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class LedgerTransactionProperty : StringProperty
    { }

    public static class LedgerTransactionPropertyExtensions
    {
        /// <summary>
        /// Wraps the key and value in a new property, passes it to the AddOrCreate overload that
        /// takes a property object, and returns that call's array.
        /// </summary>
        public static LedgerTransactionProperty[] AddOrCreate(this ICollection<LedgerTransactionProperty> properties, string key, string value)
        {
            var newProperty = new LedgerTransactionProperty { Key = key, Value = value };
            return properties.AddOrCreate(newProperty);
        }

        public static void Add(this ICollection<LedgerTransactionProperty> properties, string key, string value)
        {
            var newProperty = new LedgerTransactionProperty { Key = key, Value = value };
            properties.Add(newProperty);
        }

        public static IList<LedgerTransactionProperty> AddIfNotNullOrEmpty(
            [System.Diagnostics.CodeAnalysis.NotNull] this IList<LedgerTransactionProperty> properties, string key, string value)
        {
            // Checks for null up front, so a null list throws ArgumentNullException even when the
            // value would be skipped.
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            // Values the IsNotNullOrEmpty check rejects are skipped, and the list is returned
            // unchanged.
            if (value.IsNotNullOrEmpty())
            {
                properties.Add(key, value);
            }
            return properties;
        }

        public static IList<LedgerTransactionProperty> AddIfNotNull(
            [System.Diagnostics.CodeAnalysis.NotNull] this IList<LedgerTransactionProperty> properties, string key, string value)
        {
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            // Unlike AddIfNotNullOrEmpty, this adds an empty string and skips only null.
            if (value != null)
            {
                properties.Add(key, value);
            }
            return properties;
        }
    }
}
