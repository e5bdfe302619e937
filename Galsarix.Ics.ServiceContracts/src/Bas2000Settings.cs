/*
 * SqlSettings subtype adding one optional client number, null when unset.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
	[DataContract]
	public class Bas2000Settings : SqlSettings
	{
		[DataMember]
		public int? ClientNumber { get; set; }
	}
}
