/*
 * Pairs an invoice number with the attachment that holds its printed document.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class PrintedInvoice
    {
        [DataMember]
        public string InvoiceNumber { get; set; }
        [DataMember]
        public Attachment Attachment { get; set; }
    }
}
