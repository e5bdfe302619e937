/*
 * Data contract settings extending SqlSettings with an integer client id and a string of material
 * types.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
	[DataContract]
	public class AlfacSettings : SqlSettings
	{
		[DataMember]
		public int ClientId { get; set; }

		[DataMember]
		public string MaterialTypesToSpecifyOnInvoiceLines { get; set; }
	}
}
