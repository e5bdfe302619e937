/*
 * SQL settings for reading from a Dynamics NAV database. They cover the version, transaction use,
 * which document kinds to fetch, company name, field-name settings, table prefix and suffix, SQL
 * filter texts, reminder terms and a fallback printed-document path format. Every property is a
 * serialized data member. Two carry Description attributes, which expose help text to tools that
 * read System.ComponentModel metadata.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class DynamicsNavSqlSettings : SqlSettings
    {
        [DataMember]
        public string? Version { get; set; }

        [DataMember]
        public bool UseTransactions { get; set; }

        /// <summary>
        /// Each Get flag is a plain bool, so a value missing from the message deserializes as false
        /// and that document kind is off.
        /// </summary>
        [DataMember]
        public bool GetCreditNotes { get; set; }

        [DataMember]
        public bool GetInvoices { get; set; }

        [DataMember]
        public bool GetPayments { get; set; }

        [DataMember]
        public bool GetUnknownVouchers { get; set; }

        [DataMember]
        public bool GetInvoiceLines { get; set; }

        [DataMember]
        public bool GetPrintedDocuments { get; set; }

        [DataMember]
        public string? CompanyName { get; set; }

        [DataMember]
        public string? CountryCodeField { get; set; }

        [DataMember]
        public string? DebtorReferenceField { get; set; }

        [DataMember]
        public string? TextField { get; set; }

        [DataMember]
        public string? EmailAddressField { get; set; }

        /// <summary>
        /// The Description text is metadata only. Reading the dimension instead of the invoice
        /// field depends on the code that consumes this setting.
        /// </summary>
        [DataMember]
        [Description("Use this to specify a dimension code that has the sales person, instead of reading from the sales person field on the invoice.")]
        public string? SalesPersonDimensionCode { get; set; }

        [DataMember]
        public string? CreditNoteTableName { get; set; }

        [DataMember]
        public bool UseLocationAsDepartment { get; set; }

        [DataMember]
        public string? InvoiceLineProjectCodeField { get; set; }

        [DataMember]
        public string? TablePrefix { get; set; }

        [DataMember]
        [Description("Used on all tables")]
        public string? TableSuffix { get; set; }

        /// <summary>
        /// Both filter properties hold SQL text as plain strings, and this contract passes them
        /// through unchanged.
        /// </summary>
        [DataMember]
        public string? InvoiceSqlFilter { get; set; }

        [DataMember]
        public string? CreditNoteSqlFilter { get; set; }

        [DataMember]
        public bool UseReminderTerms { get; set; }

        [DataMember]
        public string? FallbackPrintedDocumentPathFormat { get; set; }
    }
}
