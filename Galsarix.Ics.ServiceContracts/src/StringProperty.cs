/*
 * Serializable key and value string pair. Key is declared non-null but starts out as null.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
	[DataContract]
	public class StringProperty
    {
		[DataMember]
		public string Key { get; set; } = null!;

		[DataMember]
		public string? Value { get; set; }
    }
}
