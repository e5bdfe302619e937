/*
 * Field readers that work on 1-based, inclusive character positions of a raw DI record, plus a
 * converter from a parsed DI transaction to a ledger transaction. Every typed reader takes a slice
 * through GetValue and then parses it, wrapping any parse failure in an exception that quotes the
 * slice. When the end position is left out, it defaults to the start position, so the field is one
 * character wide.
 */
using System;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
    public static class DiExternalTransactionRecordExtensions
    {
        /// <summary>
        /// Converts 1-based inclusive positions to Substring arguments. For example, (3, 4) becomes
        /// Substring(2, 2). A record shorter than end throws ArgumentOutOfRangeException.
        /// </summary>
        private static string GetValue(this DiExternalTransactionRecord record, int start, int end)
        {
            return record.Raw.Substring(start - 1, end - start + 1);
        }

        public static string GetString(this DiExternalTransactionRecord record, int start, int? end = null)
        {
            return record.GetValue(start, end ?? start).Trim();
        }

        /// <summary>
        /// The format depends on the field width: fewer than 5 characters uses yyMM, otherwise
        /// yyMMdd. For example, (10, 13) is 4 wide and is read as yyMM. A 5-wide field selects
        /// yyMMdd and so cannot match. The null provider means the current culture is used.
        /// </summary>
        public static DateTime GetDate(this DiExternalTransactionRecord record, int start, int? end = null)
        {
            var format = "yyMMdd";
            var endIndex = end ?? start;
            if (endIndex - start + 1 < 5)
            {
                format = "yyMM";
            }

            var s = record.GetValue(start, endIndex);
            try
            {
                return DateTime.ParseExact(s, format, null);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to parse '" + s + "' as DateTime using format " + format, ex);
            }
        }

        public static DateTime? GetDateNullable(this DiExternalTransactionRecord record, int start, int? end = null)
        {
            var endIndex = end ?? start;
            // A field that is empty or made only of zeros, such as "000000", counts as no date.
            // Anything else must parse, or GetDate throws.
            var b = string.IsNullOrEmpty(record.GetValue(start, endIndex).TrimStart('0'));
            return b ? (DateTime?)null : record.GetDate(start, end);
        }

        public static decimal GetDecimal(this DiExternalTransactionRecord record, int start, int end)
        {
            var s = record.GetValue(start, end);
            try
            {
                // The slice is not trimmed, and it is parsed with current-culture number rules.
                return decimal.Parse(s);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to parse value '" + s + "' as decimal", ex);
            }
        }

        public static int GetInt32(this DiExternalTransactionRecord record, int start, int? end = null)
        {
            var s = record.GetValue(start, end ?? start);

            try
            {
                // The default int.Parse rules allow surrounding spaces and a leading sign. For
                // example, " 7" parses to 7.
                return int.Parse(s);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to parse '"+s+"' as int", ex);
            }
        }

        public static bool GetBoolean(this DiExternalTransactionRecord record, int start)
        {
            var s = record.GetValue(start, start);
            // Parsing is strict: only the characters '1' and '0' are accepted.
            if (s == "1")
            {
                return true;
            }
            if (s == "0")
            {
                return false;
            }

            throw new Exception("Failed to parse '"+s+"' as boolean. Value should be either 0 or 1.");
        }

        /// <summary>
        /// Requires Record3 to be set. Exactly one account side is used: if a credit account is
        /// present, the posted amount goes to Credit and Debit is 0; otherwise it goes to Debit.
        /// </summary>
        public static LedgerTransaction AsLedgerTransaction(this DiTransaction transaction)
        {
            var creditAccount = transaction.Record3.CreditAccount;
            var debitAccount = transaction.Record3.DebitAccount;

            // A transaction may not name both sides, because the amount can only be booked against
            // one account number.
            if (!string.IsNullOrEmpty(creditAccount) && !string.IsNullOrEmpty(debitAccount))
            {
                throw new Exception("Both credit account and debit account can not be set ("+creditAccount+","+debitAccount+")");
            }

            var hasCreditAccount = !string.IsNullOrEmpty(creditAccount);
            var accountNumber = hasCreditAccount ? creditAccount : debitAccount;
            // The invoice and voucher numbers both come from the voucher number. An account number
            // longer than 4 characters, such as "10001", is booked as Customer, while "3000" is
            // booked as General.
            return new LedgerTransaction
            {
                AccountNumber =  hasCreditAccount ? creditAccount : debitAccount,
                AmountClass = Library.AmountClass.MainTransaction,
                Credit = hasCreditAccount ? transaction.Record3.PostedAmount : 0,
                Debit = hasCreditAccount ? 0 : transaction.Record3.PostedAmount,
                Date = transaction.Record2.VoucherDate,
                InvoiceNumber = transaction.Record2.VoucherNumber.ToString(),
                VoucherNumber = transaction.Record2.VoucherNumber.ToString(),
                LedgerType = accountNumber.Length > 4 ? Library.LedgerType.Customer : Library.LedgerType.General
            };
        }
    }
}
