/*
 * SqlSettings extended for one accounting system. It holds a client number, voucher type lists per
 * kind, an executable path and credentials, dimension names, a printed document path format and an
 * EDI folder path. It also holds switches that turn features such as order module, bundles,
 * invoice lines and related entries on or off.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class VismaBusinessSettings : SqlSettings
    {
        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames")]
        public string ClientNumber { get; set; }

        /// <summary>
        /// The voucher type lists are plain strings; their format is set by the code that reads
        /// them.
        /// </summary>
        [DataMember]
        public string VoucherTypes { get; set; }

        [DataMember]
        public string CashInvoicePaymentVoucherTypes { get; set; }

        [DataMember]
        public string PaymentVoucherTypes { get; set; }

        [DataMember]
        public string InterestNoteVoucherTypes { get; set; }

        [DataMember]
        public string ExecutablePath { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
        public string DepartmentDimension { get; set; }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
        public string ProjectDimension { get; set; }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
        public string PrintedDocumentPathFormat { get; set; }

        /// <summary>
        /// Each bool here is an independent switch that defaults to false when not sent.
        /// </summary>
        [DataMember]
        public bool UseOrderModule { get; set; }

        [DataMember]
        public bool UseBundles { get; set; }

        [DataMember]
        public bool GetInvoiceLines { get; set; }

        [DataMember]
        public bool GetRelatedEntriesForOpenEntries { get; set; }

        [DataMember]
        public bool UseCustomerNoRemindersFlag { get; set; }

        /// <summary>
        /// One flag per address line, so each of the four lines can be left out independently.
        /// </summary>
        [DataMember]
        public bool DoNotUseAddress1 { get; set; }

        [DataMember]
        public bool DoNotUseAddress2 { get; set; }

        [DataMember]
        public bool DoNotUseAddress3 { get; set; }

        [DataMember]
        public bool DoNotUseAddress4 { get; set; }

        [DataMember]
        public string EdiFolderPath { get; set; }
    }
}
