/*
 * Supplies two hooks for a SAP-based payment source. GetPaymentsCommand rewrites the caller's
 * command so it reads rows from PAYM, narrowed by the configured filter, the inclusive
 * document-number range and the start date. PostProcessPayments then works through the payments
 * that were read. It checks that each one is a payment and reformats nine-digit invoice numbers.
 * It converts any payment not in the base currency through the injected rate provider. All changes
 * are made on the objects passed in.
 */
namespace Galsarix.Ics.Client.Sql
{
    using Contracts;
    using FileFormats;
    using Library;
    using ServiceContracts;
    using System;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    public class RalviliaSapExtender : IFetchPaymentsCommandExtender, IPostProcessPaymentsExtender
    {
        private readonly ICurrencyRateProvider _currencyRateProvider;
        /// <summary>
        /// Every converted amount and currency code ends up in this currency.
        /// </summary>
        private const string BaseCurrency = "CHF";

        public RalviliaSapExtender(
            [NotNull] SapSettings settings,
            ICurrencyRateProvider currencyRateProvider)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _currencyRateProvider = currencyRateProvider ?? throw new ArgumentNullException(nameof(currencyRateProvider));
        }

        public SapSettings Settings { get; }
        
        public IDbCommand GetPaymentsCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand originalCommand, Range range)
        {
            #region FetchPayments WhereClause

            // SynchronizationReference joins a fixed prefix, the payment document and the invoice
            // number with no separator, so PAYDOCU 5001 and INVOICENR 123456789 give
            // 'WH-SAP-5001123456789'. The fixed COMPANY condition lets each optional clause below
            // start with " AND ".
            var query = @"
SELECT
    INVOICENR as InvoiceNumber,
    PAYAMOUNT as Amount,
    PAYCURR as CurrencyCode,
    PAYDOCU as PaymentNumber,
    PAYDATE as PaymentDate,
    ('WH-SAP-' + cast(PAYDOCU as nvarchar) + cast(INVOICENR as nvarchar)) AS SynchronizationReference
FROM PAYM
    WHERE
        COMPANY <> ''";

            // The configured filter is raw SQL and is appended as written.
            if (!Settings.SqlFilter.IsNullOrEmpty())
                query += " AND " + Settings.SqlFilter;
            // Both range bounds are inclusive and apply to the payment document number, not the
            // invoice number.
            if (range.From != null)
                query += " AND PAYDOCU >= " + range.From.Value;
            if (range.To != null)
                query += " AND PAYDOCU <= " + range.To.Value;
            if (Settings.StartDate != null)
                query += string.Format(" AND PAYDATE >= '{0:yyyy-MM-dd}'", Settings.StartDate.Value);
            
            // Only CommandText is replaced, and the same command instance is returned.
            originalCommand.CommandText = query;
            return originalCommand;
            #endregion
        }

        public Invoice[] PostProcessPayments(Invoice[] payments)
        {
            foreach (var payment in payments)
            {
                // A single non-payment voucher aborts the whole batch, and payments earlier in the
                // array may already have been changed by then.
                if (payment.VoucherType != VoucherType.Payment)
                    throw new Exception($"VoucherType is {payment.VoucherType}, not Payment. Payment #{payment.NumberFormatted}");

                // A nine-character number that IsNumber accepts is split 4 + 5, so "123456789"
                // becomes "WHZH-1234-56789". Shorter, longer or null numbers are kept as they are.
                if (payment.InvoiceNumber?.Length == 9 && payment.InvoiceNumber.IsNumber())
                    payment.InvoiceNumber = $"WHZH-{payment.InvoiceNumber.Substring(0, 4)}-{payment.InvoiceNumber.Substring(4)}";

                if (!payment.Currency.IsNullOrDefault(BaseCurrency, StringComparison.Ordinal))
                    ConvertCurrency(payment);
            }

            return payments;
        }

        /// <summary>
        /// Fetches one rate for the payment's date and currency and scales the lines, the ledger
        /// transactions and the header amounts by it. Only after that does it set Currency to the
        /// base currency. With a rate of 0.95, an Amount of 200 becomes 190.
        /// </summary>
        private void ConvertCurrency(Invoice payment)
        {
            var rate = _currencyRateProvider.GetCurrencyRate(payment.Date, payment.Currency, BaseCurrency);

            if (payment.Lines?.Any() == true)
            {
                // Only lines for which HasAmounts is true are scaled. No line currency is changed
                // here.
                foreach (var line in payment.Lines.Where(l => l.HasAmounts()))
                {
                    line.Amount *= rate;
                    line.NetAmount *= rate;
                    line.VatAmount *= rate;
                }
            }

            if (payment.LedgerTransactions?.Any() == true)
            {
                foreach (var ledgerTransaction in payment.LedgerTransactions)
                {
                    // The payment's rate is reused unless the transaction's currency or date
                    // differs, which saves a provider call.
                    var ledgerTransactionRate = rate;

                    if (!payment.Currency.EqualText(ledgerTransaction.Currency) || ledgerTransaction.Date != payment.Date)
                        ledgerTransactionRate = _currencyRateProvider.GetCurrencyRate(ledgerTransaction.Date, ledgerTransaction.Currency, BaseCurrency);

                    ledgerTransaction.Credit *= ledgerTransactionRate;
                    ledgerTransaction.Debit *= ledgerTransactionRate;
                    ledgerTransaction.Currency = BaseCurrency;
                }
            }

            // The header is scaled last, and Currency is set only at the end because the
            // transaction check above compares against the payment's original currency.
            payment.NetAmount *= rate;
            payment.VatAmount *= rate;

            payment.Amount *= rate;
            payment.Currency = BaseCurrency;
        }
    }
}
