/*
 * Data contract settings extending SqlSettings with one boolean flag for invoice lines.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
	[DataContract]
	public class BestValueHipSettings : SqlSettings
	{
		[DataMember]
		public bool GetInvoiceLines { get; set; }
	}
}
