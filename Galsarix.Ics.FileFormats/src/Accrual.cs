/*
 * Turns ledger transactions whose period reaches into another month than their voucher date into
 * accrual postings. CreateAccrualLedgerTransactions filters the input and looks up each line's
 * accrual account in the VAT account mappings. It books the net amount on that account, then books
 * it back in monthly parts from GetAccrualWithPrecision (weighted by days) or
 * GetAccrualWithoutPrecision (even split). At the end every generated line is copied once more
 * onto the balance account.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [Description("Norwegian: Periodisering\r\nNote that this regards months only, not days. ")]
    public static class Accrual
    {
        /// <summary>
        /// Returns only generated lines, the accrual lines followed by their balance-account
        /// copies; the input transactions themselves are not in the result.
        /// </summary>
        public static IEnumerable<ILedgerTransaction> CreateAccrualLedgerTransactions(
            string countryCode,
            IEnumerable<ILedgerTransaction> transactions,
            IReadOnlyCollection<IVatAccountMapping> accounts,
            string balanceAccount, 
            bool useAccrualOnAllAccounts,
            string accrualTaxCode,
            int? maxNumberOfDaysBack, 
            [MaybeNull] Contracts.IDebtor debtor, 
            bool withPrecision)
        {
            if (balanceAccount.IsNullOrEmpty()) throw new ArgumentNullException(nameof(balanceAccount));

            var ledgerTransactions = new List<ILedgerTransaction>();
            // The query is lazy, so GetAccrualAccountNumber runs as the foreach below enumerates
            // and its exceptions escape without the catch block's wrapping. A line qualifies only
            // when both period dates are set and one of them falls in another month than the
            // voucher date.
            var transactionsAndAccounts = 
                from t in transactions
                let isAccrual = t.LedgerType == LedgerType.ACC 
                                && (t.VoucherType.IsInvoice() || t.VoucherType == VoucherType.ACC) 
                                && t.EndDate is not null 
                                && t.FromDate is not null 
                                && (t.EndDate.Value.IsDifferentMonthThan(t.Date) || t.FromDate.Value.IsDifferentMonthThan(t.Date))
                where isAccrual
                let accrualAccountNumber = GetAccrualAccountNumber(accounts, t.AccountNumber, useAccrualOnAllAccounts)
                where !accrualAccountNumber.IsNullOrEmpty()
                select (transaction: t, accrualAccountNumber);
            foreach (var (transaction, accrualAccountNumber) in transactionsAndAccounts)
            {
                try
                {
                    string accountNumber = accrualAccountNumber!;
                    if (transaction.EndDate is null) throw new Exception("EndDate should be set here");
                    if (transaction.FromDate is null) throw new Exception("FromDate should be set here");

                    var fromDate = transaction.FromDate.Value;
                    var toDate = transaction.EndDate.Value;
                    
                    // The accrued amount is net of VAT, e.g. a contra amount of 1250 with 250 VAT
                    // accrues 1000.
                    var amount = transaction.GetContraAmount() - transaction.GetVatAmount(countryCode);

                    // The full net amount goes onto the accrual account as one line with the
                    // period dates cleared.
                    var accrualTransaction = transaction.AsLedgerTransactionClone();
                    accrualTransaction.Debtor = debtor?.AsDebtor();
                    accrualTransaction.SetAmount(amount);
                    accrualTransaction.VatClass = VatClass.NS;
                    accrualTransaction.TaxCode = accrualTaxCode;
                    accrualTransaction.AccountNumber = accountNumber;
                    accrualTransaction.FromDate = null;
                    accrualTransaction.EndDate = null;
                    ledgerTransactions.Add(accrualTransaction);

                    // Each monthly part is set through SetContraAmount, unlike the SetAmount used
                    // for the full line above.
                    foreach (var (tempAmount, tempDate) in withPrecision
                        ? GetAccrualWithPrecision(fromDate, toDate, amount)
                        : GetAccrualWithoutPrecision(fromDate, toDate, amount))
                    {
                        var clone = transaction.AsLedgerTransactionClone();
                        clone.Debtor = debtor?.AsDebtor();
                        clone.AccountNumber = accountNumber;
                        clone.VatClass = VatClass.NS;
                        clone.TaxCode = accrualTaxCode;
                        clone.SetContraAmount(tempAmount);
                        // With maxNumberOfDaysBack = 30, a part dated 45 days ago is dated today
                        // instead; null leaves every part on its own date.
                        clone.Date = maxNumberOfDaysBack.HasValue && tempDate < DateTime.Today.AddDays(-maxNumberOfDaysBack.Value) 
                            ? DateTime.Today 
                            : tempDate;
                        clone.FromDate = null;
                        clone.EndDate = null;
                        ledgerTransactions.Add(clone);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception($"Failed to generate accrual transactions for {transaction}", ex);
                }
            }

            // ToList is needed because adding to ledgerTransactions while the lazy iterator still
            // enumerates it would throw InvalidOperationException.
            ledgerTransactions.AddRange(GetRevertedTransactions(ledgerTransactions, balanceAccount).ToList());

            return ledgerTransactions;
        }

        private static DateTime LastDayOfMonth(DateTime date)
        {
            var returnDate = FirstDayOfMonth(date);
            returnDate = returnDate.AddMonths(1);
            return returnDate.AddDays(-1);
        }

        private static DateTime FirstDayOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        private static IEnumerable<ILedgerTransaction> GetRevertedTransactions(IEnumerable<ILedgerTransaction> transactions, string accountNumber)
        {
            foreach (var transaction in transactions)
            {
                var clone = transaction.AsLedgerTransactionClone();
                clone.AccountNumber = accountNumber;
                // The balance-account copy carries the source line's contra amount as its amount.
                clone.SetAmount(((ILedgerTransaction)clone).GetContraAmount());
                yield return clone;
            }
        }

        /// <summary>
        /// With useAccrualOnAllAccounts, anything but exactly one mapping for the sales account
        /// throws; otherwise no mapping gives null, so the line is skipped, and several mappings
        /// make SingleOrDefault throw.
        /// </summary>
        private static string? GetAccrualAccountNumber(IEnumerable<IVatAccountMapping> accounts, string accountNumber, bool useAccrualOnAllAccounts)
        {
            if (string.IsNullOrWhiteSpace(accountNumber)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(accountNumber));
            var filteredAccounts = accounts.Where(a => a.SalesAccountNumber == accountNumber).ToCollection();
            if (useAccrualOnAllAccounts && filteredAccounts.Count != 1) throw new Exception($"Expected 1 mapping for account {accountNumber}, found {filteredAccounts.Count}");
            return filteredAccounts.SingleOrDefault()?.AccrualAccountNumber;
        }

        /// <summary>
        /// Counts calendar months inclusively and ignores days: 15 November to 10 February of the
        /// next year gives 12 + 2 - 11 + 1 = 4.
        /// </summary>
        public static int GetNumberOfMonths(DateTime fromDate, DateTime toDate)
        {
            return (toDate.Year - fromDate.Year) * 12 + toDate.Month - fromDate.Month + 1;
        }

        /// <summary>
        /// 100 over 3 months gives 33.33 per month with a difference of 100 - 99.99 = 0.01, which
        /// goes on the first month: 33.34, 33.33, 33.33, each dated the last day of its month.
        /// </summary>
        public static IEnumerable<(decimal AmountexVat, DateTime Date)> GetAccrualWithoutPrecision(DateTime fromDate, DateTime toDate, decimal amount)
        {
            var numberOfMonths = GetNumberOfMonths(fromDate, toDate);

            var periodAmount = Math.Round(amount / numberOfMonths, 2, MidpointRounding.AwayFromZero);
            var difference = Math.Round(amount - periodAmount * numberOfMonths, 2, MidpointRounding.AwayFromZero);

            for (var i = 0; i < numberOfMonths; i++)
            {
                yield return (i == 0 ? difference + periodAmount : periodAmount, LastDayOfMonth(fromDate.AddMonths(i)));
            }
        }

        [return: NotNull]
        public static IEnumerable<(decimal AmountexVat, DateTime Date)> GetAccrualWithPrecision(DateTime fromDate, DateTime toDate, decimal amount)
        {
            if (Math.Abs(amount) < 0.01M)
            {
                throw new Exception("Amount must be specified");
            }

            if (!fromDate.IsDifferentMonthThan(toDate))
            {
                yield return (amount, toDate);
                yield break;
            }

            fromDate = fromDate.Date;
            toDate = toDate.Date;

            // Day counts include both ends, hence AddDays(1) after the time of day is dropped.
            var totalNumberOfDays = (int)(toDate.AddDays(1) - fromDate).TotalDays;

            var currentDate = LastDayOfMonth(fromDate);
            decimal remainder = amount;
            // Each month gets its share of days times the amount, rounded, and the month holding
            // toDate takes the remainder, so the parts add up to the amount. With a 28-day
            // February, 20 January to 10 March is 12 + 28 + 10 = 50 days, so 100 splits into 24,
            // 56 and 20, the last dated 10 March.
            while (currentDate <= toDate)
            {
                var numberOfDays = (int)(currentDate.AddDays(1) - FirstDayOfMonth(currentDate).Max(fromDate)).TotalDays;
                var monthAmount = currentDate == toDate ? remainder : (numberOfDays / (decimal)totalNumberOfDays * amount).RoundAmount();
                yield return (monthAmount, currentDate.Min(toDate));
                remainder -= monthAmount;
                if (currentDate == toDate) break;
                // LastDayOfMonth is applied again because a month end plus one month need not be a
                // month end: 30 April plus one month is 30 May, moved to 31 May.
                currentDate = LastDayOfMonth(currentDate.AddMonths(1)).Min(toDate);
            }

            if (remainder != 0) throw new Exception($"Got a remainder of {remainder} after doing the calculation");
        }
    }
}
