/*
 * Describes one ledger posting, with Credit and Debit as separate non-nullable decimals and Date
 * required while every other date is nullable.
 */
using System.Collections.Generic;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public interface ILedgerTransaction
    {
        string VoucherNumber { get; }
        string AccountNumber { get; }
        string AccountName { get; }
        string InvoiceNumber { get; }
        string CreditInvoiceNumber { get; }
        IDebtor Debtor { get; }
        string Kid { get; }
        string Text { get; }
        /// <summary>
        /// Both sides are plain decimals and cannot be null, so no value separates an unset side
        /// from zero.
        /// </summary>
        decimal Credit { get; }
        decimal Debit { get; }
        string Currency { get; }
        LedgerType LedgerType { get; }
        AmountClass AmountClass { get; }
        System.DateTime Date { get; }
        System.DateTime? FromDate { get; }
        System.DateTime? EndDate { get; }
        System.DateTime? DateDue { get; }
        System.DateTime? DeliveryDate { get; }
        VatClass VatClass { get; }
        string TaxCode { get; }
        /// <summary>
        /// VoucherType and VoucherTypeCode, like VatClass and TaxCode, give an enum and a string
        /// side by side; ITaxCodeProvider converts between VatClass and tax-code strings.
        /// </summary>
        VoucherType VoucherType { get; }
        string VoucherTypeCode { get; }
        string DepartmentCode { get; }
        string ProjectCode { get; }
        string ProjectName { get; }
        string CostsBearer { get; }
        IReadOnlyDictionary<string, string> Properties { get; }
    }
}
