namespace Galsarix.Ics.ServiceContracts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Galsarix.Ics.Library;

    /// <summary>
    ///     The extension methods for handling <see cref="InvoiceProperty" /> and <see cref="InvoiceLineProperty" />.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public static class InvoicePropertyExtensions
    {
        /// <summary>
        ///     Adds a <see cref="InvoiceProperty" /> to an array of <see cref="InvoiceProperty" />.
        /// </summary>
        /// <param name="invoiceProperties">
        ///     The invoice properties.
        /// </param>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        /// <returns>
        ///     This invoice property array.
        /// </returns>
        public static InvoiceProperty[] AddArray(this InvoiceProperty[] invoiceProperties, string key, string value)
        {
            // AddArray returns a new array; the caller must keep the returned value, as the input
            // array is not grown in place.
            return invoiceProperties.AddArray(new InvoiceProperty { Key = key, Value = value });
        }

        /// <summary>
        ///     Adds a <see cref="InvoiceProperty" /> to a list of <see cref="InvoiceProperty" />.
        /// </summary>
        /// <param name="properties">
        ///     The properties.
        /// </param>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        public static void Add(this List<InvoiceProperty> properties, string key, string value)
        {
            properties.Add(new InvoiceProperty { Value = value, Key = key });
        }

        /// <summary>
        ///     Add, if not null, a <see cref="InvoiceProperty" /> to this list of <see cref="InvoiceProperty" />
        /// </summary>
        /// <param name="properties">
        ///     The properties.
        /// </param>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        public static void AddIfNotNull(this List<InvoiceProperty> properties, string key, string value)
        {
            // Only null is skipped; empty and whitespace values are still added.
            if (value == null) 
                return; 

            Add(properties, key, value);
        }

        /// <summary>
        ///     Add, if not null or white space, a <see cref="InvoiceProperty" /> to this list of
        ///     <see cref="InvoiceProperty" />
        /// </summary>
        /// <param name="properties">
        ///     The properties.
        /// </param>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        public static void AddIfNotNullOrWhiteSpace(this List<InvoiceProperty> properties, string key, string value)
        {
            // Drops null, empty and whitespace-only values, unlike AddIfNotNull.
            if (value.IsNotNullOrWhiteSpace())
                Add(properties, key, value);
        }

        /// <summary>
        ///     Attempts to either update an existing <see cref="InvoiceProperty" /> or add a new <see cref="InvoiceProperty" />
        ///     into the list.
        /// </summary>
        /// <param name="properties">
        ///     The properties.
        /// </param>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        /// <returns>
        ///     The new array.
        /// </returns>
        public static InvoiceProperty[] AddOrCreate(
            this ICollection<InvoiceProperty> properties,
            string key,
            string value)
        {
            InvoiceProperty invoiceProperty = new InvoiceProperty { Key = key, Value = value };

            // Returns a new array instead of changing the collection, so the result must be
            // assigned back to keep the change.
            return properties.AddOrCreate(invoiceProperty);
        }
		
		/// <summary>
        ///     Attempts to either update an existing <see cref="DebtorProperty" /> or add a new <see cref="DebtorProperty" />
        ///     into the list.
        /// </summary>
        /// <param name="properties">
        ///     The properties.
        /// </param>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        /// <returns>
        ///     The new array.
        /// </returns>
        public static DebtorProperty[] AddOrCreate(
            this ICollection<DebtorProperty> properties,
            string key,
            string value)
        {
            DebtorProperty debtorProperty = new DebtorProperty { Key = key, Value = value };

            return properties.AddOrCreate(debtorProperty);
        }

        /// <summary>
        ///     Attempts to either update an existing <see cref="InvoiceProperty" /> or add a new <see cref="InvoiceProperty" />
        ///     into the list, but only if value is not null or empty.
        /// </summary>
        /// <param name="properties">
        ///     The properties.
        /// </param>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        /// <returns>
        ///     The new array.
        /// </returns>
        public static InvoiceProperty[] AddOrCreateIfNotNullOrEmpty(
            this ICollection<InvoiceProperty> properties,
            string key,
            string value)
        {
            // An empty value leaves the properties as they are, but still returns a fresh array,
            // and never null, even when the input is null.
            if (value.IsNullOrEmpty())
                return properties?.ToArray() ?? Array.Empty<InvoiceProperty>(); 

            return properties.AddOrCreate(key, value);
        }

        /// <summary>
        ///     Adds to the properties if not null or empty. This also assign created array to debtor.Properties if value is not
        ///     null or empty. Otherwise it will be left unchanged.
        /// </summary>
        /// <param name="debtor">
        ///     The debtor.
        /// </param>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        /// <returns>
        ///     The same debtor with possibly a new debtor.
        /// </returns>
        public static Debtor AddToPropertiesIfNotNullOrEmpty(this Debtor debtor, string key, string value)
        {
            // Properties are reassigned only for a non-empty value; otherwise the existing array,
            // including null, stays untouched.
            if (value.IsNotNullOrEmpty())
                debtor.Properties = debtor.Properties.AddOrCreate(key, value);

            return debtor;
        }

        /// <summary>
        ///     Adds a <see cref="InvoiceLineProperty" /> to an array of <see cref="InvoiceLineProperty" />.
        /// </summary>
        /// <param name="invoiceProperties">
        ///     The invoice line properties.
        /// </param>
        /// <param name="key">
        ///     The string key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        /// <returns>
        ///     The new invoice line property.
        /// </returns>
        public static InvoiceLineProperty[] AddArray(
            this InvoiceLineProperty[] invoiceProperties,
            string key,
            string value)
        {
            return invoiceProperties.AddArray(new InvoiceLineProperty { Key = key, Value = value });
        }

        /// <summary>
        ///     Adds a <see cref="InvoiceLineProperty" /> to a list of <see cref="InvoiceLineProperty" />.
        /// </summary>
        /// <param name="properties">
        ///     The list.
        /// </param>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        public static void Add(this IList<InvoiceLineProperty> properties, string key, string value)
        {
            properties.Add(new InvoiceLineProperty { Value = value, Key = key });
        }

        /// <summary>
        ///     Adds to the properties if not null or empty. This also assign created array to invoiceLine.Properties if value is
        ///     not null or empty. Otherwise it will be left unchanged.
        /// </summary>
        /// <param name="invoiceLine">
        ///     The invoice Line.
        /// </param>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        /// <returns>
        ///     The same invoiceLine with possibly a new list.
        /// </returns>
        public static InvoiceLine AddToPropertiesIfNotNullOrEmpty(
            this InvoiceLine invoiceLine,
            string key,
            string value)
        {
            // Same rule as for debtors: a null or empty value leaves the line's Properties
            // reference unchanged.
            if (value.IsNotNullOrEmpty())
                invoiceLine.Properties = invoiceLine.Properties.AddOrCreate(key, value);

            return invoiceLine;
        }

        /// <summary>
        ///     Attempts to either update an existing <see cref="InvoiceLineProperty" /> or add a new
        ///     <see cref="InvoiceLineProperty" /> into the list.
        /// </summary>
        /// <param name="properties">
        ///     The properties.
        /// </param>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        /// <returns>
        ///     The new array.
        /// </returns>
        public static InvoiceLineProperty[] AddOrCreate(
            this ICollection<InvoiceLineProperty> properties,
            string key,
            string value)
        {
            InvoiceLineProperty invoiceLineProperty = new InvoiceLineProperty { Key = key, Value = value };
             
			return properties.AddOrCreate(invoiceLineProperty);
        }

        /// <summary>
        ///     Add, if not null, a <see cref="InvoiceLineProperty" /> to this list of <see cref="InvoiceLineProperty" />
        /// </summary>
        /// <param name="properties">
        ///     The properties.
        /// </param>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        public static void AddIfNotNull(this IList<InvoiceLineProperty> properties, string key, string value)
        {
            // Only null is skipped; empty strings are added.
            if (value == null) return;

            Add(properties, key, value);
        }

        /// <summary>
        ///     Merge and joins two collection of <see cref="InvoiceProperty" />.
        /// </summary>
        /// <param name="first">
        ///     The first.
        /// </param>
        /// <param name="second">
        ///     The second.
        /// </param>
        /// <returns>
        ///     The merged collection
        /// </returns>
        public static InvoiceProperty[] MergeWith(this ICollection<InvoiceProperty> first, ICollection<InvoiceProperty> second)
        {
            // The default joins values that share a key with ", ", e.g. "A" and "B" become "A, B".
            return MergeWith(first, second, key => ", ");
        }

        /// <summary>
        ///     Merge and joins two collection of <see cref="InvoiceProperty" />.
        /// </summary>
        /// <param name="first">
        ///     The first.
        /// </param>
        /// <param name="second">
        ///     The second.
        /// </param>
        /// <param name="getSeparatorFunc">
        ///     The Get separator func.
        /// </param>
        /// <returns>
        ///     The merged collection
        /// </returns>
        public static InvoiceProperty[] MergeWith(this ICollection<InvoiceProperty> first, ICollection<InvoiceProperty> second, Func<string, string> getSeparatorFunc)
        {
            // The separator function is checked first, so it must be given even when one side is
            // empty.
            if (getSeparatorFunc == null)
                throw new ArgumentNullException(nameof (getSeparatorFunc));

            // When one side is null or empty, the other is copied unmerged, which can be null when
            // both are null.
            if (first.IsNullOrEmpty())
                return second?.ToArray();

            if (second.IsNullOrEmpty())
                return first?.ToArray();

            // Union keeps each key once, ordered as first seen in first and then in second; values
            // for a key are joined with first's value before second's, using that key's separator.
            var merged =
                first.Select(f => f.Key)
                    .Union(second.Select(s => s.Key))
                    .Select(
                        key =>
                            new
                            {
                                key,
                                value = first.TryGet(key).Append(second.TryGet(key), getSeparatorFunc(key))
                            })
                    .ToArray();

            return merged.Select(o => new InvoiceProperty { Key = o.key, Value = o.value })
                .ToArray();
        }
    }
}
