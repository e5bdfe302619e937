/*
 * An invoice or similar voucher as a data contract, with debtor, numbering, dates, amounts,
 * references, lines, totals, ledger transactions, attachments, cash payments and key-value
 * properties. Public members use concrete types such as Debtor, Address and InvoiceLine arrays,
 * which the serializers handle, while explicit IVoucher members expose the same data through the
 * library interfaces. Each explicit member reads straight from its concrete property, so setting
 * the property is all that is needed, and the IgnoreDataMember markings keep that data from being
 * serialized a second time.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    [Serializable]
    public class Invoice : Contracts.INumberedFormattedAndDated, IVoucher
    {
        /// <summary>
        /// MaybeNull tells nullable analysis that the getter may return null, even where the type
        /// is read as non-nullable.
        /// </summary>
        [DataMember]
        [MaybeNull]
        public Debtor? Debtor { get; set; }

        [IgnoreDataMember]
        IDebtor? IVoucher.Debtor => Debtor;

        [DataMember]
        public string VoucherTypeCode { get; set; }

        [DataMember]
        public string InvoiceNumber { get; set; }

        [DataMember]
        public string? SourceEntryId { get; set; }

        [DataMember]
        public string? SynchronizationReference { get; set; }

        [DataMember]
        public string? OrderNumber { get; set; }

        [DataMember]
        public Address? DeliveryAddress { get; set; }

        [IgnoreDataMember]
        IAddress? IVoucher.DeliveryAddress => DeliveryAddress;

        [DataMember]
        public long Number { get; set; }

        [DataMember]
        public string NumberFormatted { get; set; }

        [DataMember]
        public string? Currency { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public DateTime? DateDue { get; set; }

        [DataMember]
        public DateTime? DeliveryDate { get; set; }

        [DataMember]
        public string? DebtorReference { get; set; }

        [DataMember]
        public decimal? VatAmount { get; set; }

        [DataMember]
        public decimal? NetAmount { get; set; }

        [DataMember]
        public decimal Amount { get; set; }

        [DataMember]
        public decimal? Remainder { get; set; }

        [DataMember]
        public decimal? Rounding { get; set; }

        [DataMember]
        public string? Kid { get; set; }

        [DataMember]
        public string? Text { get; set; }

        [DataMember]
        public string? SalesPerson { get; set; }

        [DataMember]
        public string? Department { get; set; }

        [DataMember]
        public string? DepartmentCode { get; set; }

        [DataMember]
        public string? Project { get; set; }

        [DataMember]
        public string? ProjectCode { get; set; }

        [DataMember]
        public string? LanguageCode { get; set; }

        [DataMember]
        public string? BankAccountNumber { get; set; }

        [DataMember]
        public string? CreditorBankAccountNumber { get; set; }

        [DataMember]
        public string? CreditInvoiceNumber { get; set; }

        [DataMember]
        public bool? CashInvoice { get; set; }

        [DataMember]
        public bool? NoMonitoring { get; set; }

        [DataMember]
        public string? PaymentMethodCode { get; set; }

        [DataMember]
        public string? PaymentMethod { get; set; }

        [DataMember]
        public InvoiceLine[]? Lines { get; set; }

        /// <summary>
        /// The null-forgiving operator only silences the compiler warning: when Lines is null this
        /// returns null despite its non-nullable type; the same holds for Totals,
        /// LedgerTransactions, CashPayments and Attachments below.
        /// </summary>
        [IgnoreDataMember]
        IEnumerable<IInvoiceLine> IVoucher.Lines => Lines!;

        [DataMember]
        public TotalLine[]? Totals { get; set; }

        [IgnoreDataMember]
        IEnumerable<ITotalLine> IVoucher.Totals => Totals!;

        [DataMember]
        public LedgerTransaction[]? LedgerTransactions { get; set; }

        [IgnoreDataMember]
        IEnumerable<ILedgerTransaction> IVoucher.LedgerTransactions => LedgerTransactions!;

        [DataMember]
        public Attachment? PrintedInvoice { get; set; }

        [IgnoreDataMember]
        IAttachment? IVoucher.PrintedInvoice => PrintedInvoice;

        [DataMember]
        public Attachment[]? Attachments { get; set; }

        [DataMember]
        public CashPayment[]? CashPayments { get; set; }

        [IgnoreDataMember]
        IEnumerable<ICashPayment> IVoucher.CashPayments => CashPayments!;

        [DataMember]
        public Library.VoucherType VoucherType { get; set; }

        [DataMember]
        public InvoiceProperty[]? Properties { get; set; }

        /// <summary>
        /// Built anew by ToDictionary on every read, so edits to the result do not reach
        /// Properties; it is null when Properties is null, and two entries with the same key, such
        /// as two with key "A", throw ArgumentException. XmlIgnore keeps XmlSerializer from writing
        /// it.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public Dictionary<string, string>? PropertiesDictionary => Properties?.ToDictionary(a => a.Key, a => a.Value)!;

        /// <summary>
        /// Returns the freshly built dictionary, so each read through IVoucher pays for a rebuild
        /// and reflects the current Properties array.
        /// </summary>
        IReadOnlyDictionary<string, string>? IVoucher.Properties => PropertiesDictionary!;

        [IgnoreDataMember]
        IEnumerable<IAttachment>? IVoucher.Attachments => Attachments!;

        /// <summary>
        /// Maps to Project, not ProjectCode.
        /// </summary>
        [IgnoreDataMember]
        string? IVoucher.ProjectName => Project;

        /// <summary>
        /// Returns whatever the GetName extension produces, so string conversions and debugger
        /// views show that name.
        /// </summary>
        public override string ToString()
        {
            return this.GetName();
        }
    }
}
