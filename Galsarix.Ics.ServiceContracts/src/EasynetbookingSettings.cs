/*
 * SQL settings for this booking integration: a hotel number, two fetch switches, and an optional
 * next invoice id that may be left unset.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
	public class EasynetbookingSettings : SqlSettings
	{
		[DataMember]
		public int HotelNumber { get; set; }

		[DataMember]
		public bool GetPrintedInvoices { get; set; }

		[DataMember]
		public bool GetPaymentsWithoutInvoiceNumber { get; set; }

		[DataMember]
		public long? NextEhfInvoiceId { get; set; }
	}
}
