using System;
using System.Collections.Generic;
using Galsarix.Ics.FileFormats;

namespace Galsarix.Ics.Library
{
    /// <summary>
    /// Posts a payment against a ledger account: the payment's amount on the customer ledger and
    /// the opposite amount on the ledger (bank) account, so the two sum to zero. An incoming
    /// payment carries a negative amount, which credits the customer and debits the account.
    /// </summary>
    public class PaymentLedgerTransactionsGenerator
    {
        public IEnumerable<ILedgerTransaction> Generate(IVoucher payment, string ledgerAccount)
        {
            if (payment == null)
                throw new ArgumentNullException(nameof(payment));
            if (string.IsNullOrEmpty(ledgerAccount))
                throw new ArgumentException("The ledger account must be given", nameof(ledgerAccount));

            var customerTransaction = CreateTransaction(payment, LedgerType.Debtor, payment.Debtor?.Number).SetAmount(payment.Amount);
            customerTransaction.Debtor = payment.Debtor.AsDebtor();

            return new[]
            {
                customerTransaction,
                CreateTransaction(payment, LedgerType.GeneralLedger, ledgerAccount).SetAmount(-payment.Amount)
            };
        }

        private static LedgerTransaction CreateTransaction(IVoucher payment, LedgerType ledgerType, string accountNumber) => new LedgerTransaction
        {
            LedgerType = ledgerType,
            AccountNumber = accountNumber,
            VoucherNumber = payment.NumberFormatted,
            VoucherType = payment.VoucherType,
            VoucherTypeCode = payment.VoucherTypeCode,
            Date = payment.Date,
            InvoiceNumber = payment.InvoiceNumber,
            Kid = payment.Kid,
            Text = payment.Text,
            Currency = payment.Currency,
            DepartmentCode = payment.DepartmentCode,
            ProjectCode = payment.ProjectCode
        };
    }
}
