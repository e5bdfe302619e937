/*
 * Holds one voucher's data as mutable properties and exposes it through IVoucher. Explicit
 * interface members return the concrete-typed properties as their interface types. Number and
 * NumberFormatted share two backing fields that the setters keep in step. InvoiceNumber falls back
 * to the formatted number when nothing has been assigned to it.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using static Galsarix.Ics.Library.NumberedExtensions;
using static Galsarix.Ics.Library.DatedExtensions;
using System.Collections.Immutable;

namespace Galsarix.Ics.FileFormats
{
    [Serializable]
    public class Voucher : IVoucher, INumberedFormattedAndDated
    {
        /// <summary>
        /// Setting Number to 0 also sets NumberFormatted to "0". Properties starts empty, so the
        /// indexer works on a fresh voucher.
        /// </summary>
        public Voucher()
        {
            Number = 0;
            Properties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Reads straight from the dictionary, so a missing key throws KeyNotFoundException rather
        /// than returning null.
        /// </summary>
        public string this[string key] { get { return Properties[key]; } }

        public Debtor Debtor { get; set; }

        public string VoucherTypeCode { get; set; }
        IDebtor IVoucher.Debtor => Debtor;

        /// <summary>
        /// Uses the stored value when one was assigned. Otherwise it returns NumberFormatted, but
        /// only when VoucherType's underlying value is at or below CreditInvoice's. Example: with
        /// Number = 42 and nothing assigned, such a type yields "42". Assigning null restores the
        /// fallback.
        /// </summary>
        public string InvoiceNumber { get => _invoiceNumber == null && VoucherType <= VoucherType.CreditInvoice ? NumberFormatted : _invoiceNumber; set => _invoiceNumber = value; }

        public string SourceEntryId { get; set; }

        public string SynchronizationReference { get; set; }

        public string OrderNumber { get; set; }

        IAddress IVoucher.DeliveryAddress => DeliveryAddress;
        IAttachment IVoucher.PrintedInvoice => PrintedInvoice;

        public VoucherType VoucherType { get; set; }

        private string _invoiceNumber;
        private string _numberFormatted;
        private long _number;

        public string NumberFormatted
        {
            get { return _numberFormatted; }
            set { SetNumberFormatted(value, true); }
        }

        /// <summary>
        /// Stores the text first and then derives _number through GetNumber. If that call throws,
        /// _numberFormatted already holds the new text while _number keeps its old value.
        /// </summary>
        public void SetNumberFormatted(string value, bool requireValidNumber = true)
        {
            _numberFormatted = value;
            _number = value.GetNumber(requireValidNumber);
        }

        /// <summary>
        /// Sets both fields without parsing. The caller must pass a pair that agree, because
        /// nothing here checks it.
        /// </summary>
        public void SetNumber(string numberFormatted, long number)
        {
            _numberFormatted = numberFormatted;
            _number = number;
        }

        public Address DeliveryAddress { get; set; }

        public long Number
        {
            get { return _number; }
            // Format "0" writes the integer without group separators; for example, 1234 becomes
            // "1234". Setting Number therefore overwrites any formatted text that was set earlier.
            set { _number = value; _numberFormatted = value.ToString("0"); }
        }

        public string Currency { get; set; }

        public DateTime Date { get; set; }

        public DateTime? DateDue { get; set; }

        public DateTime? DeliveryDate { get; set; }

        public string DebtorReference { get; set; }

        public virtual decimal? VatAmount { get; set; }

        public virtual decimal? NetAmount { get; set; }

        public virtual decimal? Rounding { get; set; }

        public virtual decimal Amount { get; set; }

        public decimal? Remainder { get; set; }

        public string Kid { get; set; }

        public string Text { get; set; }

        public string SalesPerson { get; set; }

        public string Department { get; set; }

        public string DepartmentCode { get; set; }

        public string ProjectName { get; set; }

        public string ProjectCode { get; set; }

        public string LanguageCode { get; set; }

        public string BankAccountNumber { get; set; }

        public string CreditorBankAccountNumber { get; set; }

        public string CreditInvoiceNumber { get; set; }

        public bool? CashInvoice { get; set; }

        public bool? NoMonitoring { get; set; }

        public string PaymentMethodCode { get; set; }

        public string PaymentMethod { get; set; }

        public Attachment PrintedInvoice { get; set; }

        public Attachment[] Attachments { get; set; }
        public IReadOnlyCollection<CashPayment> CashPayments { get; set; }

        /// <summary>
        /// Each of these returns the property as is, so a null array or collection reaches IVoucher
        /// callers as null, not as an empty sequence.
        /// </summary>
        IEnumerable<ICashPayment> IVoucher.CashPayments => CashPayments;
        IEnumerable<IAttachment> IVoucher.Attachments => Attachments;
        IEnumerable<IInvoiceLine> IVoucher.Lines => Lines;
        IEnumerable<ITotalLine> IVoucher.Totals => Totals;
        IEnumerable<ILedgerTransaction> IVoucher.LedgerTransactions => LedgerTransactions;
        public InvoiceLine[] Lines { [return: MaybeNull] get; set; }
        public TotalLine[] Totals { get; set; }
        public LedgerTransaction[] LedgerTransactions { get; set; }

        public override string ToString()
        {
            return this.GetName();
        }

        /// <summary>
        /// The constructor's empty dictionary can be replaced wholesale, as the XML reader does.
        /// Dictionary implements IReadOnlyDictionary, so the interface member below returns it
        /// without copying.
        /// </summary>
        public Dictionary<string, string> Properties { [return: MaybeNull] get; set; }
        IReadOnlyDictionary<string, string> IVoucher.Properties => Properties;
    }
}
