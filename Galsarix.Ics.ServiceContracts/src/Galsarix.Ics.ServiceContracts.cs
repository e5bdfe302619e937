/*
 * Serializable settings types extend SqlSettings or FileSettings with options specific to each
 * source, and a wrapper exposes a collection of formatted ranges. The settings classes are marked
 * with DataContract and DataMember, so their added properties are carried through service
 * serialization; several add no members of their own. RangeCollection<T> forwards every
 * ICollection<T> operation to the collection passed to its constructor. Changes made through the
 * wrapper therefore show in the caller's collection and the other way round, and IsReadOnly
 * reports what the inner collection reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Galsarix.Ics.Contracts;
using System.Collections;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.ServiceContracts
{
	[DataContract]
	public class AgressoSettings : SqlSettings
	{
	}
	[DataContract]
	public class Aspect4Settings : SqlSettings
	{
		[DataMember]
		public int? CompanyGroupNumber { get; set; }
		[DataMember]
		public int? CompanyNumber { get; set; }

		[DataMember]
		public string PrintedDocumentPathFormat { get; set; }

        /// <summary>
        /// True if InvoiceLines should be imported if found.
        /// </summary>
        [DataMember]
        public bool? GetInvoiceLines { get; set; }

	}
	[DataContract]
	public class OptimaSettings : SqlSettings
	{
	}
	[DataContract]
	public class ProdsysSettings : SqlSettings
	{
	}
	/// <summary>
	/// Fixing T to IFormattedRange lets this type also implement IRangeCollection while reusing the
	/// generic forwarding code.
	/// </summary>
	public class RangeCollection : RangeCollection<IFormattedRange>, IRangeCollection
	{
		public RangeCollection(ICollection<IFormattedRange> ranges)
			: base(ranges)
		{
		}
	}
	public class RangeCollection<T> : ICollection<T> where T : IFormattedRange
	{
		private readonly ICollection<T> _ranges;

		public RangeCollection(ICollection<T> ranges)
		{
			// Rejecting null here lets every other member use _ranges without a check.
			if (ranges == null) throw new ArgumentNullException("ranges");
			_ranges = ranges;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _ranges.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override String ToString()
		{
			// For two ranges formatting as "1-5" and "9" this returns "1-5, 9"; an empty
			// collection gives an empty string.
			return String.Join(", ", _ranges.Select(r => r.GetFormattedRange()));
		}

		#region ICollection<T> Members

		public void Add(T item)
		{
			_ranges.Add(item);
		}

		public void Clear()
		{
			_ranges.Clear();
		}

		public bool Contains(T item)
		{
			return _ranges.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			_ranges.CopyTo(array, arrayIndex);
		}

		public bool Remove(T item)
		{
			return _ranges.Remove(item);
		}

		public int Count
		{
			get { return _ranges.Count; }
		}

		public bool IsReadOnly
		{
			get { return _ranges.IsReadOnly; }
		}
		#endregion
	}

	[DataContract]
	public class ByggsafeFakturaSettings : SqlSettings
	{
	}
	[DataContract]
	public class Fakt2000Settings : SqlSettings
	{
	}
	[DataContract]
	public class FixbilDekkSettings : SqlSettings
	{
	}
	[DataContract]
	public class InfoSoftFileSettings : FileSettings
	{
	}
	[DataContract]
	public class OpusSettings : SqlSettings
	{
	}
	[DataContract]
	public class RubiconFileSettings : FileSettings
	{
		[DataMember]
		public int? CodePage { get; set; }

		[DataMember]
		public bool InvoiceNumberFromContraEntry { get; set; }
	}
	[DataContract]
	public class UniMicroAccessSettings : SqlSettings
	{
		[DataMember]
		public String DatabasePath { get; set; }
	}
	[DataContract]
	public class VismaGlobalTransactionsSettings : SqlSettings
	{
	}
}
