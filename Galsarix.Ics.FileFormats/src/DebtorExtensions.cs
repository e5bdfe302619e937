/*
 * Reads and writes debtor facts through the debtor's string Properties collection. The
 * AddToProperties overloads store each value as text. Each overload replaces the Properties
 * reference with the result of AddOrCreate and returns the same debtor, so calls can be chained.
 * IsPrivatePerson and IsSupplier read such keys back.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;

namespace Galsarix.Ics.FileFormats
{
	public static class DebtorExtensions
	{
		/// <summary>
		/// Indicates whether the debtor is a private person. 
		/// </summary>
		/// <param name="debtor">The debtor to check</param>
		/// <returns>NULL if it's not known</returns>
		public static bool? IsPrivatePerson(this IDebtor debtor)
		{
			if (debtor == null)
			{
				return null;
			}

			// An explicit "Debtor.IsPrivatePerson" entry outranks both numbers below. A debtor
			// with both an organisation number and a person number counts as not private.
			var debtorIsPrivatePersonAsString = debtor.Properties.TryGet("Debtor.IsPrivatePerson");
			if (debtorIsPrivatePersonAsString != null)
			{
				return debtorIsPrivatePersonAsString.ToBoolean();
			}

			if (debtor.OrganisationNumber.IsNotNullOrEmpty())
			{
				return false;
			}

			if (debtor.PersonNumber.IsNotNullOrEmpty())
			{
				return true;
			}
			return null;
		}

		public static bool IsSupplier(this IDebtor debtor)
		{
			// True only when the "Debtor.Type" entry matches the name of DebtorType.Supplier under
			// EqualText.
			return debtor.Properties.TryGet("Debtor.Type").EqualText(DebtorType.Supplier.ToString());
		}

		#region AddToProperties

		public static Debtor AddToProperties(this Debtor debtor, string key, bool? value)
		{
			// Booleans are stored as "True" or "False". A null value is still passed on to
			// AddOrCreate rather than skipped.
			debtor.Properties = debtor.Properties.AddOrCreate(key, value == null ? (string)null : value.Value ? bool.TrueString : bool.FalseString);

			return debtor;
		}

		public static Debtor AddToProperties(this Debtor debtor, string key, DateTime? value)
		{
			// The "s" format writes a sortable date and time without an offset. The DateTimeOffset
			// overload uses "o", which also keeps the offset and fractional seconds.
			debtor.Properties = debtor.Properties.AddOrCreate(key, value?.ToInvariantCultureString("s"));

			return debtor;
		}

		public static Debtor AddToProperties(this Debtor debtor, string key, DateTimeOffset? value)
		{
			debtor.Properties = debtor.Properties.AddOrCreate(key, value?.ToInvariantCultureString("o"));

			return debtor;
		}
		public static Debtor AddToProperties(this Debtor debtor, string key, Guid? value)
		{
			debtor.Properties = debtor.Properties.AddOrCreate(key, value == null ? (string)null : value.Value.ToString());

			return debtor;
		}
		public static Debtor AddToProperties(this Debtor debtor, string key, decimal? value)
		{
			debtor.Properties = debtor.Properties.AddOrCreate(key, value.ToInvariantCultureString());

			return debtor;
		}
		public static Debtor AddToProperties(this Debtor debtor, string key, long? value)
		{
			debtor.Properties = debtor.Properties.AddOrCreate(key, value.ToInvariantCultureString());

			return debtor;
		}
		public static Debtor AddToProperties(this Debtor debtor, string key, string value)
		{
			debtor.Properties = debtor.Properties.AddOrCreate(key, value);

			return debtor;
		}
		public static Debtor AddToPropertiesIfNotNull(this Debtor debtor, string key, string value)
		{
			// Unlike AddToProperties, a null value leaves Properties untouched.
			return value == null ? debtor : debtor.AddToProperties(key, value);
		}
		#endregion
	}
}
