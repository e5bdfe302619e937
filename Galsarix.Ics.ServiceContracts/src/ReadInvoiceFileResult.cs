/*
 * Serializable result holding an array of invoices, which may be null.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class ReadInvoiceFileResult
    {
        [DataMember]
        public Invoice[]? Invoices { get; set; }
    }
}
