using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// SQL settings for Global, plus API login members for the case where transactions are booked
    /// back.
    /// </summary>
    [DataContract]
    public class VismaGlobalSettings : SqlSettings
    {
        [DataMember]
        public bool UseCustomerInsteadOfChain { get; set; }

        /// <summary>
        /// Works together with TransactionsViewName, which names the view that is read when this is
        /// set.
        /// </summary>
        [DataMember]
        public bool UseTransactions { get; set; }

        [DataMember]
        public string TransactionsViewName { get; set; }

        /// <summary>
        /// These voucher type properties are plain strings holding lists of types for invoices,
        /// payments and interest notes.
        /// </summary>
        [DataMember]
        public string InvoiceVoucherTypes { get; set; }

        [DataMember]
        public string PaymentVoucherTypes { get; set; }

        [DataMember]
        public string InterestNoteVoucherTypes { get; set; }

        [DataMember]
        public bool GetPrintedInvoices { get; set; }

        [DataMember]
        public bool GetInvoiceLines { get; set; }

        [DataMember]
        public bool GetLedgerTransactions { get; set; }

        [DataMember]
        public bool DisableCurrencyHandling { get; set; }

        /// <summary>
        /// Use the CustomerName field from the columns below instead of
        /// from the debtor, used only if GetInvoiceLines is set.
        /// </summary>
        [DataMember]
        public bool UseInvoiceCustomerName { get; set; }

        /// <summary>
        /// Use the contents of the columns below instead of the debtor
        /// address. Used only if GetInvoiceLines is set.
        /// </summary>
        /// <remarks>
        /// Columns: Address, Address2, Address3
        /// </remarks>
        [DataMember]
        public bool UseInvoiceAddress { get; set; }

        /// <summary>
        /// Use the contents of the EmailAddress column instead of the
        /// debtor email address. Used only if GetInvoiceLines is set.
        /// </summary>
        [DataMember]
        public bool UseInvoiceEmailAddress { get; set; }

        /// <summary>
        /// If this option is set Global will always use the EMAILADDRESS column for individual reminders and the
        /// INVOICEEMAILADDRESS column for batch reminders if they are NOT empty. If a customer has multiple
        /// relationships then the invoice email addresses for the customer are merged. If they have no invoices then
        /// the EMAILADDRESS column in the DEBTOR table in Global will be used. 
        /// </summary>
        [DataMember]
        public bool PreferReminderEmailAddress { get; set; }

        /// <summary>
        /// Each of these switches leaves out one debtor address line; there are three here against
        /// four in VismaBusinessSettings.
        /// </summary>
        [DataMember]
        public bool DoNotUseAddress1 { get; set; }

        [DataMember]
        public bool DoNotUseAddress2 { get; set; }

        [DataMember]
        public bool DoNotUseAddress3 { get; set; }

        /// <summary>
        /// Whether the text is also taken into account when duplicate entries are removed.
        /// </summary>
        [DataMember]
        public bool UseTextWhenDeduplicating { get; set; }

        /// <summary>
        /// Holds several path formats in one string, separated by the | character as the
        /// Description says.
        /// </summary>
        [DataMember]
        [Description("Multiple paths can be separated by |")]
        [SuppressMessage("Microsoft.Globalization", "CA1014:MarkAssembliesWithClsCompliant")]
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
        public string FallbackPrintedDocumentPathFormat { get; set; }

        [DataMember]
        public string Server { get; set; }

        [DataMember]
        public string ClientName { get; set; }

        /// <summary>
        /// The Norwegian Description says the key is found in the licence information in Global,
        /// and the customer needs it to log on from a third party.
        /// </summary>
        [DataMember]
        [Description("Finnes i lisensnformasjon i Global. Kunden må ha babinøkkel for å kunne logge på fra 3. part")]
        public string BapiKey { get; set; }

        /// <summary>
        /// The Norwegian Description says this is not needed when the user running the web service
        /// is a valid user in Global.
        /// </summary>
        [DataMember]
        [Description("Trengs ikke dersom brukeren som kjører webservice er gyldig bruker i Global")]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool BookTransactions { get; set; }
    }
}
