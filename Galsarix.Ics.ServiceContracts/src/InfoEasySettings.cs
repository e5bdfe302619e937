/*
 * SQL settings extended with a company number, voucher type strings for invoices and payments, a
 * printed document path format, and switches for printed invoices, imported invoices, invoice
 * lines and dimensions.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class InfoEasySettings : SqlSettings
    {
        [DataMember]
        public int? CompanyNumber { get; set; }

        [DataMember]
        public bool GetPrintedInvoices { get; set; }

        [DataMember]
        public string? PrintedDocumentPathFormat { get; set; }

        [DataMember]
        public string InvoiceVoucherTypes { get; set; }

        [DataMember]
        public string PaymentVoucherTypes { get; set; }

        [DataMember]
        public bool ImportedInvoices { get; set; }

        [DataMember]
        public bool GetInvoiceLines { get; set; }

        [DataMember]
        public bool GetDimensions { get; set; }
    }
}
