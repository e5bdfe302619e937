/*
 * Data contract settings extending SqlSettings with two serialized boolean flags for transactions
 * and invoice lines.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
	[DataContract]
	public class AgroSettings : SqlSettings
	{
		[DataMember]
		public bool UseTransactions { get; set; }

		[DataMember]
		public bool GetInvoiceLines { get; set; }
	}
}
