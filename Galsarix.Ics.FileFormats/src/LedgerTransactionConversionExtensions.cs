using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public static class LedgerTransactionConversionExtensions
    {
        /// <summary>
        /// The signed amount: debit less credit, so a credit of 50 gives -50.
        /// </summary>
        public static decimal GetAmount(this ILedgerTransaction transaction) => transaction.Debit - transaction.Credit;

        /// <summary>
        /// The amount seen from the other side: credit less debit.
        /// </summary>
        public static decimal GetContraAmount(this ILedgerTransaction transaction) => transaction.Credit - transaction.Debit;

        /// <summary>
        /// The sum of the transactions' signed amounts.
        /// </summary>
        public static decimal GetAmount(this IEnumerable<ILedgerTransaction> transactions) => transactions.Sum(t => t.GetAmount());

        public static decimal GetContraAmount(this IEnumerable<ILedgerTransaction> transactions) => transactions.Sum(t => t.GetContraAmount());

        /// <summary>
        /// Returns the same instance when it already is a LedgerTransaction; otherwise a copy. Null
        /// stays null.
        /// </summary>
        public static LedgerTransaction AsLedgerTransaction(this ILedgerTransaction transaction) =>
            transaction == null ? null : transaction as LedgerTransaction ?? transaction.AsLedgerTransactionClone();

        /// <summary>
        /// A new LedgerTransaction with the fields copied; its debtor and properties are copies too.
        /// </summary>
        public static LedgerTransaction AsLedgerTransactionClone(this ILedgerTransaction transaction)
        {
            if (transaction == null)
                return null;

            return new LedgerTransaction
            {
                VoucherNumber = transaction.VoucherNumber,
                AccountNumber = transaction.AccountNumber,
                AccountName = transaction.AccountName,
                InvoiceNumber = transaction.InvoiceNumber,
                CreditInvoiceNumber = transaction.CreditInvoiceNumber,
                Debtor = transaction.Debtor.AsDebtorClone(),
                Kid = transaction.Kid,
                Text = transaction.Text,
                Credit = transaction.Credit,
                Debit = transaction.Debit,
                Currency = transaction.Currency,
                LedgerType = transaction.LedgerType,
                AmountClass = transaction.AmountClass,
                Date = transaction.Date,
                FromDate = transaction.FromDate,
                EndDate = transaction.EndDate,
                DateDue = transaction.DateDue,
                DeliveryDate = transaction.DeliveryDate,
                VatClass = transaction.VatClass,
                TaxCode = transaction.TaxCode,
                VoucherType = transaction.VoucherType,
                VoucherTypeCode = transaction.VoucherTypeCode,
                DepartmentCode = transaction.DepartmentCode,
                ProjectCode = transaction.ProjectCode,
                ProjectName = transaction.ProjectName,
                CostsBearer = transaction.CostsBearer,
                Properties = transaction.Properties?.ToDictionary(p => p.Key, p => p.Value)
            };
        }
    }
}
