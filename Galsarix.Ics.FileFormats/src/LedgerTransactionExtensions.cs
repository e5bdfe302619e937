/*
 * Converts ledger transactions into vouchers, filters transaction sequences and a voucher's
 * transactions by ledger type or account number, and writes typed values as strings into a
 * transaction's Properties dictionary. The voucher-based filters check the voucher and its
 * LedgerTransactions, then hand off to the generic sequence filters, which match on LedgerType.
 * Each AddToProperties overload turns its value into a string, stores it through AddOrCreate and
 * returns the same transaction so calls can be chained.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Galsarix.Ics.FileFormats
{
    public static class LedgerTransactionExtensions
    {
        /// <summary>
        /// Builds a voucher from one transaction; voucherType, when given, replaces only the
        /// result's VoucherType.
        /// </summary>
        public static IVoucher AsVoucher(this ILedgerTransaction lt, VoucherType? voucherType = null)
        {
            // The debtor comes from the transaction's own Debtor when present. Otherwise a Debtor
            // ledger line gets a minimal debtor made from its account number and name, and any
            // other line gets none, which also leaves countryCode null below.
            var debtor = lt.Debtor?.AsDebtor() ?? (lt.LedgerType == LedgerType.Debtor ? new Debtor { Number = lt.AccountNumber, Name = lt.AccountName } : null);
            var countryCode = debtor?.Address?.CountryCode;
            // VAT is computed only when a country code is known and the VAT class passes
            // IfNotNullOrDefault against VatClass.None; otherwise VatAmount stays null rather than
            // zero.
            var vatAmount = countryCode.IsNotNullOrEmpty() && lt.VatClass.IfNotNullOrDefault(VatClass.None) != null ? (decimal?)lt.GetVatAmount(countryCode) : null;
            var amount = lt.GetAmount();
            // The gross amount adds VAT to the net amount and counts missing VAT as 0: net 100
            // with VAT 25 gives Amount 125 and NetAmount 100, while without VAT both are 100.
            var grossAmount = amount + vatAmount.GetValueOrDefault();

            // The formatted number is the invoice number for invoice-type transactions that carry
            // one, and the voucher number otherwise; this test uses the transaction's own
            // VoucherType, not the voucherType argument.
            return new Voucher
            {
                Debtor = debtor,
                VoucherType = voucherType ?? lt.VoucherType,
                NumberFormatted = lt.VoucherType.IsInvoice() && lt.InvoiceNumber.IsNotNullOrEmpty() ? lt.InvoiceNumber : lt.VoucherNumber,
                Amount = grossAmount,
                NetAmount = amount,
                Currency = lt.Currency,
                Date = lt.Date,
                DateDue = lt.DateDue,
                DepartmentCode = lt.DepartmentCode,
                Kid = lt.Kid,
                Text = lt.Text,
                VoucherTypeCode = lt.VoucherTypeCode,
                VatAmount = vatAmount,
                InvoiceNumber = lt.InvoiceNumber,
                CreditInvoiceNumber = lt.CreditInvoiceNumber,
                ProjectCode = lt.ProjectCode,
                ProjectName = lt.ProjectName,
                DeliveryDate = lt.DeliveryDate
            };
        }

        /// <summary>
        /// Keeps only lines whose LedgerType is Debtor. The method is not an iterator, so a null
        /// sequence throws at the call, while the filtering runs lazily when the result is
        /// enumerated; the supplier and general ledger variants below work the same way.
        /// </summary>
        [return: NotNull]
        public static IEnumerable<T> DebtorTransactions<T>([NotNull] this IEnumerable<T> ledgerTransactions)
            where T : ILedgerTransaction
        {
            if (ledgerTransactions == null)
            {
                throw new ArgumentNullException(nameof(ledgerTransactions));
            }

            return ledgerTransactions.Where(lt => lt.LedgerType == LedgerType.Debtor);
        }

        [return: NotNull]
        public static IEnumerable<T> SupplierTransactions<T>([NotNull] this IEnumerable<T> ledgerTransactions)
            where T : ILedgerTransaction
        {
            if (ledgerTransactions == null)
            {
                throw new ArgumentNullException(nameof(ledgerTransactions));
            }

            return ledgerTransactions.Where(lt => lt.LedgerType == LedgerType.Supplier);
        }

        [return: NotNull]
        public static IEnumerable<T> GeneralLedgerTransactions<T>([NotNull] this IEnumerable<T> ledgerTransactions)
            where T : ILedgerTransaction
        {
            if (ledgerTransactions == null)
            {
                throw new ArgumentNullException(nameof(ledgerTransactions));
            }

            return ledgerTransactions.Where(lt => lt.LedgerType == LedgerType.GeneralLedger);
        }

        /// <summary>
        /// Filters a voucher's transactions through the sequence overload. A null voucher or a null
        /// LedgerTransactions list each throw ArgumentNullException, the latter naming
        /// LedgerTransactions; the supplier and general ledger overloads follow the same pattern.
        /// </summary>
        [return: NotNull]
        public static IEnumerable<ILedgerTransaction> DebtorTransactions([NotNull] this IVoucher voucher)
        {
            if (voucher == null)
            {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.LedgerTransactions == null)
            {
                throw new ArgumentNullException(nameof(voucher.LedgerTransactions));
            }

            return voucher.LedgerTransactions.DebtorTransactions();
        }

        [return: NotNull]
        public static IEnumerable<ILedgerTransaction> SupplierTransactions([NotNull] this IVoucher voucher)
        {
            if (voucher == null)
            {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.LedgerTransactions == null)
            {
                throw new ArgumentNullException(nameof(voucher.LedgerTransactions));
            }

            return voucher.LedgerTransactions.SupplierTransactions();
        }

        [return: NotNull]
        public static IEnumerable<ILedgerTransaction> GeneralLedgerTransactions([NotNull] this IVoucher voucher)
        {
            if (voucher == null)
            {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.LedgerTransactions == null)
            {
                throw new ArgumentNullException(nameof(voucher.LedgerTransactions));
            }

            return voucher.LedgerTransactions.GeneralLedgerTransactions();
        }

        /// <summary>
        /// Matches by exact string comparison against the number's decimal text, so an account
        /// stored as "01500" does not match 1500.
        /// </summary>
        public static IEnumerable<T> WhereAccountNumber<T>(this IEnumerable<T> ledgerTransactions, int accountNumber)
            where T : ILedgerTransaction
        {
            return ledgerTransactions.Where(lt => lt.AccountNumber.Equals(accountNumber.ToString()));
        }

        /// <summary>
        /// Stores true as bool.TrueString and false as bool.FalseString ("True" and "False"), and
        /// null as a null value. The result of AddOrCreate is assigned back to Properties, whatever
        /// dictionary it returns.
        /// </summary>
        public static LedgerTransaction AddToProperties(this LedgerTransaction ledgerTransaction, string key, bool? value)
        {
            ledgerTransaction.Properties = ledgerTransaction.Properties.AddOrCreate(key, value == null ? (string)null : value == false ? bool.FalseString : bool.TrueString);
            return ledgerTransaction;
        }

        public static LedgerTransaction AddToProperties(this LedgerTransaction ledgerTransaction, string key, DateTime? value)
        {
            // The standard "s" format gives the sortable yyyy-MM-ddTHH:mm:ss pattern without a
            // time zone; null stays null.
            ledgerTransaction.Properties = ledgerTransaction.Properties.AddOrCreate(key, value?.ToInvariantCultureString("s"));
            return ledgerTransaction;
        }

        public static LedgerTransaction AddToProperties(this LedgerTransaction ledgerTransaction, string key, DateTimeOffset? value)
        {
            // The "o" round-trip format keeps fractional seconds and the offset, so the exact
            // instant can be parsed back.
            ledgerTransaction.Properties = ledgerTransaction.Properties.AddOrCreate(key, value?.ToInvariantCultureString("o"));
            return ledgerTransaction;
        }

        public static LedgerTransaction AddToProperties(this LedgerTransaction ledgerTransaction, string key, Guid? value)
        {
            ledgerTransaction.Properties = ledgerTransaction.Properties.AddOrCreate(key, value?.ToString());
            return ledgerTransaction;
        }
        public static LedgerTransaction AddToProperties(this LedgerTransaction ledgerTransaction, string key, decimal? value)
        {
            ledgerTransaction.Properties = ledgerTransaction.Properties.AddOrCreate(key, value.ToInvariantCultureString());
            return ledgerTransaction;
        }

        public static LedgerTransaction AddToProperties(this LedgerTransaction ledgerTransaction, string key, long? value)
        {
            ledgerTransaction.Properties = ledgerTransaction.Properties.AddOrCreate(key, value.ToInvariantCultureString());
            return ledgerTransaction;
        }

        public static LedgerTransaction AddToProperties(this LedgerTransaction ledgerTransaction, string key, string value)
        {
            ledgerTransaction.Properties = ledgerTransaction.Properties.AddOrCreate(key, value);
            return ledgerTransaction;
        }

        /// <summary>
        /// Skips null or empty values, so no key is written for them; a whitespace-only string is
        /// still stored.
        /// </summary>
        public static LedgerTransaction AddToPropertiesIfNotNullOrEmpty(this LedgerTransaction ledgerTransaction, string key, string value)
        {
            return value.IsNullOrEmpty() ? ledgerTransaction : ledgerTransaction.AddToProperties(key, value);
        }
    }
}
