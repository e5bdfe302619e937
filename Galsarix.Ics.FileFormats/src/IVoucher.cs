/*
 * Describes one voucher on top of INumberedFormattedAndDated: its debtor, references and amounts,
 * and the lines, totals, ledger transactions, attachments and cash payments beneath it. Most
 * values are optional, but Amount is a plain decimal and so always has one.
 */
using System;
using System.Collections.Generic;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public interface IVoucher: INumberedFormattedAndDated
    {
        IDebtor Debtor { get; }
        VoucherType VoucherType { get; }
        string VoucherTypeCode { get; }
        string InvoiceNumber { get; }
        string SourceEntryId { get; }
        string SynchronizationReference { get; }
        string OrderNumber { get; }
        IAddress DeliveryAddress { get; } 
        string Currency { get; }
        DateTime? DateDue { get; }
        DateTime? DeliveryDate { get; }
        string DebtorReference { get; }
        decimal? VatAmount { get; }
        decimal? NetAmount { get; }
        decimal? Rounding { get; }
        decimal Amount { get; }
        decimal? Remainder { get; }
        string Kid { get; }
        string Text { get; }
        string SalesPerson { get; }
        string Department { get; } 
        string DepartmentCode { get; }
        string ProjectName { get; }
        string ProjectCode { get; }
        string LanguageCode { get; }
        string BankAccountNumber { get; }
        string CreditorBankAccountNumber { get; }
        string CreditInvoiceNumber { get; }
        /// <summary>
        /// CashInvoice and NoMonitoring are nullable bools, so unset differs from false.
        /// </summary>
        bool? CashInvoice { get; }
        bool? NoMonitoring { get; }
        string PaymentMethodCode { get; }
        string PaymentMethod { get; }
        IEnumerable<IInvoiceLine> Lines { get; }
        IEnumerable<ITotalLine> Totals { get; }
        IEnumerable<ILedgerTransaction> LedgerTransactions { get; }
        /// <summary>
        /// PrintedInvoice is a single attachment kept apart from the Attachments sequence.
        /// </summary>
        IAttachment PrintedInvoice { get; }
        IEnumerable<IAttachment> Attachments { get; }
        IEnumerable<ICashPayment> CashPayments { get; }
        /// <summary>
        /// Properties is read-only here, unlike the mutable dictionary in ICashPayment.
        /// </summary>
        IReadOnlyDictionary<string, string> Properties { get; }
    }
}
