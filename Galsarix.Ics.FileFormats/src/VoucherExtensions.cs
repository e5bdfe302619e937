/*
 * Extension helpers read and write voucher and ledger-transaction data: they pick display numbers
 * and labels, find the cash account, work out paid and remaining amounts, convert amounts to a
 * creditor's currency and store typed values in a voucher's string property map. Many of them look
 * in the Properties dictionary first, under keys such as FormattedNumber, CurrencyRate or
 * CashAccountNumber, and use typed fields only as a fallback. Both GetName overloads settle the
 * voucher type and numbers, then hand off to the private GetVoucherName, which picks the
 * translated label. The typed AddToProperties overloads turn values into invariant strings and
 * return the voucher so calls can be chained.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    public static class VoucherExtensions
    {
        /// <summary>
        /// Prefers the FormattedNumber property and falls back to NumberFormatted; GetName reads
        /// the same property key, so both show the same number.
        /// </summary>
        public static string GetDisplayNumber([NotNull] this IVoucher voucher)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            return voucher.Properties.TryGet("FormattedNumber").GetValueOrDefault(voucher.NumberFormatted);
        }

        /// <summary>
        /// Returns the ledger type and account that cash payments were booked against. When
        /// payments exist, their account and ledger pairs must collapse to one. When there are
        /// none, the account comes from the CashAccountNumber property and the ledger is Debtor,
        /// even if that property is absent.
        /// </summary>
        public static (LedgerType LedgerType, string AccountNumber) GetCashAccount([NotNull] this IVoucher voucher)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            if (voucher.CashPayments.IsNotNullOrEmpty())
            {
                // The anonymous type compares by value, so several payments naming the same
                // account and ledger count as one distinct pair.
                var accountNumber = voucher.CashPayments.Select(cp => new
                {
                    cp.AccountNumber,
                    cp.LedgerType
                }).TrySingleDistinct();

                // A null result is an error only when some payment names an account; if every
                // account number is empty, the method returns Undefined with a null account
                // instead of throwing.
                if (accountNumber == null)
                {
                    if (voucher.CashPayments.Any(v => v.AccountNumber.IsNotNullOrEmpty()))
                    {
                        throw new Exception("Failed to get single cash account number from cash payments");
                    }
                }

                return (accountNumber?.LedgerType ?? LedgerType.Undefined, accountNumber?.AccountNumber);
            }
            return (LedgerType.Debtor, voucher.Properties.TryGet("CashAccountNumber"));   
        }

        /// <summary>
        /// Overwrites the header totals with the sums over Lines, where a null line Amount counts
        /// as zero. For example, line amounts 100, null and -20 give Amount 80. Throws when there
        /// are no lines rather than setting zero totals.
        /// </summary>
        public static void SetVoucherAmountsEqualToLineAmounts([NotNull]this Voucher voucher)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            if (voucher.Lines.IsNullOrEmpty()) throw new ArgumentException("voucher does not contain any lines");

            voucher.Amount = voucher.Lines.Sum(l => l.Amount.GetValueOrDefault());
            voucher.NetAmount = voucher.Lines.Sum(l => l.NetAmount);
            voucher.VatAmount = voucher.Lines.Sum(l => l.VatAmount);
        }

        /// <summary>
        /// Accepts only invoice types and orders. An explicit Remainder wins (Amount 500 with
        /// Remainder 120 gives 380). Next comes the sum of cash payments, with null amounts counted
        /// as zero. Then a cash invoice counts as fully paid, and anything else counts as unpaid.
        /// </summary>
        public static decimal GetPaidAmount([NotNull] this IVoucher voucher)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));

            if (!voucher.VoucherType.IsInvoice() && voucher.VoucherType != VoucherType.Order)
                throw new NotSupportedException("Unsupported voucher type: " + voucher.VoucherType);

            if (voucher.Remainder.HasValue)
                return voucher.Amount - voucher.Remainder.Value;
            if (voucher.CashPayments.IsNotNullOrEmpty())
                return voucher.CashPayments.Sum(cp => cp.Amount.GetValueOrDefault());
            if (!voucher.CashInvoice.GetValueOrDefault(false))
                return 0;

            return voucher.Amount;
        }

        public static string GetName(this IVoucher voucher)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));

            // An unspecified type is chosen by sign: a negative amount makes a credit note, while
            // zero or positive makes an invoice. This is the same rule GetVoucherType uses.
            var voucherType = voucher.VoucherType != VoucherType.Unspecified
                ? voucher.VoucherType
                : voucher.Amount < 0
                    ? VoucherType.CreditNote
                    : VoucherType.Invoice;
            // Despite its name, this holds the voucher number (the formatted number, or else the
            // numeric Number) and becomes the voucherNumber argument below.
            var invoiceNumber = voucher.NumberFormatted
                .GetValueOrDefault(voucher.Number.ToString());

            // The invoice number falls back to the voucher number, so GetVoucherName's null checks
            // only fail if both are missing.
            var inv = voucher.InvoiceNumber.GetValueOrDefault(invoiceNumber);

            var formattedInvoiceNumber = voucher.Properties.TryGet("FormattedNumber");

            return GetVoucherName(
                voucherType, inv,
                invoiceNumber, formattedInvoiceNumber, voucher.Properties, voucher.CashInvoice);
        }

        /// <summary>
        /// Ledger transactions pass no properties and no cash flag, so the cancellation-note and
        /// cash-invoice labels never apply here, and an unspecified type is labelled as
        /// LedgerTransaction.
        /// </summary>
        public static string GetName([NotNull] this ILedgerTransaction transaction)
        {
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));

            var voucherType = transaction.VoucherType == VoucherType.Unspecified
                ? VoucherType.LedgerTransaction
                : transaction.VoucherType;
            var invoiceNumber = transaction.VoucherNumber;

            var invoice = transaction.InvoiceNumber.GetValueOrDefault(invoiceNumber);

            return GetVoucherName(
                voucherType, invoice,
                invoiceNumber,  /* displayNumber */  null, /* voucherProperties */ null, /* cashInvoice */ false);
        }

        /// <summary>
        /// Invoices and credit notes show the display number if there is one, else the invoice
        /// number. Cancellation notes show the voucher number. Every other type shows its
        /// translated name plus the display number, or else the voucher number.
        /// </summary>
        private static string GetVoucherName(VoucherType voucherType, string invoiceNumber, string voucherNumber, string displayNumber,
            IReadOnlyDictionary<string, string> voucherProperties = null, bool? cashInvoice = false)
        {
            if (invoiceNumber == null) throw new ArgumentNullException(nameof(invoiceNumber));
            if (voucherNumber == null) throw new ArgumentNullException(nameof(voucherNumber));
            // Callers must settle Unspecified first, and both GetName overloads do so.
            if (voucherType == VoucherType.Unspecified) throw new Exception("Vouchertype must be specified");

            var formattedInvoiceNumber = displayNumber.GetValueOrDefault(invoiceNumber);

            if (voucherType == VoucherType.Invoice) {
                if (cashInvoice.GetValueOrDefault(false))
                {
                    return Translations.CashInvoiceX.FormatString(formattedInvoiceNumber);
                }
                else
                {
                    return Translations.InvoiceX.FormatString(formattedInvoiceNumber);
                }
            }

            if (voucherType == VoucherType.CreditNote)
            {
                // A missing IsCancellationNote value counts as false, so the credit-note label is
                // used.
                if (voucherProperties != null && voucherProperties.TryGet("IsCancellationNote").ToBooleanNullable().GetValueOrDefault())
                {

                    return Translations.CancellationNoteX.FormatString(voucherNumber);
                }

                return Translations.CreditNoteX.FormatString(formattedInvoiceNumber);
            }

            return voucherType.Translate() + " " + displayNumber.GetValueOrDefault(voucherNumber);
        }


        public static decimal GetRemainder(this IVoucher voucher)
        {
            // A voucher without a Remainder counts as wholly outstanding: Amount 250 with no
            // Remainder gives 250.
            return voucher.Remainder.GetValueOrDefault(voucher.Amount);
        }

        /// <summary>
        /// Adds up the per-voucher remainders; an empty sequence gives 0.
        /// </summary>
        public static decimal GetRemainder<T>(this IEnumerable<T> vouchers) where T : IVoucher
        {
            if (vouchers == null) throw new ArgumentNullException(nameof(vouchers));
            return vouchers.Sum(v => v.GetRemainder());
        }

        /// <summary>
        /// Filters first, so only vouchers that match the predicate contribute.
        /// </summary>
        public static decimal GetRemainder<T>(this IEnumerable<T> vouchers, Func<T, bool> predicate) where T : IVoucher
        {
            if (vouchers == null) throw new ArgumentNullException(nameof(vouchers));
            return vouchers.Where(predicate).Sum(v => v.GetRemainder());
        }

        /// <summary>
        /// Adds up raw Amount values and ignores Remainder, unlike GetRemainder.
        /// </summary>
        public static decimal GetAmount<T>(this IEnumerable<T> vouchers) where T : IVoucher
        {
            if (vouchers == null) throw new ArgumentNullException(nameof(vouchers));
            return vouchers.Sum(v => v.Amount);
        }

        /// <summary>
        /// Gives the same result as GetAmount, including its ArgumentNullException for a null
        /// sequence.
        /// </summary>
        public static decimal Sum<T>(this IEnumerable<T> vouchers) where T : IVoucher
        {
            return vouchers.GetAmount();
        }

        public static bool GetNoMonitoring(this IVoucher voucher)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));

            // Monitoring is off if either the voucher or its debtor says so; a missing debtor or a
            // null flag counts as false.
            return voucher.NoMonitoring.GetValueOrDefault() || (voucher.Debtor?.NoMonitoring.GetValueOrDefault()).GetValueOrDefault();
        }

        public static bool IsInvoiceOrUnspecified([NotNull] this IVoucher voucher)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            return voucher.VoucherType.IsInvoiceOrUnspecified();
        }


        public static decimal? ConvertToCreditorCurrency(this ICurrencyRateProvider currencyRateProvider, [NotNull] IVoucher voucher, decimal? amount, string creditorCurrency)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));

            // A null amount comes back as null without asking the rate provider.
            if (!amount.HasValue) return null;
            return ConvertToCreditorCurrency(currencyRateProvider, voucher, amount.Value, creditorCurrency);
        }

        public static decimal ConvertToCreditorCurrency(this ICurrencyRateProvider currencyRateProvider, [NotNull] IVoucher voucher, decimal amount, string creditorCurrency)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));

            // The result is the rate times the amount; for example, amount 100 at rate 0.5 gives
            // 50.
            var currentRate = GetRateToCreditorCurrency(currencyRateProvider, voucher, creditorCurrency);
            return currentRate * amount;
        }

        /// <summary>
        /// A CurrencyRate property, parsed with invariant culture, overrides the provider and
        /// ignores date and foreignCurrency. Otherwise the source currency is foreignCurrency, then
        /// the voucher's Currency, then the creditor currency itself, and the date defaults to the
        /// voucher date.
        /// </summary>
        public static decimal GetRateToCreditorCurrency(this ICurrencyRateProvider currencyRateProvider, [NotNull] IVoucher voucher, string creditorCurrency, DateTime? date = null, string foreignCurrency = null)
        {

            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            var fromProperties = voucher.Properties.TryGet("CurrencyRate").ToDecimalNullable(CultureInfo.InvariantCulture);
            if (fromProperties != null)
            {
                return fromProperties.Value;
            }

            return currencyRateProvider.GetCurrencyRate(date ?? voucher.Date, foreignCurrency.GetValueOrDefault(voucher.Currency.GetValueOrDefault(creditorCurrency)), creditorCurrency);
        }

        public static decimal GetAmountCreditorCurrency([NotNull] this ILedgerTransaction transaction, ICurrencyRateProvider currencyRates, string creditorCurrency)
        {
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));

            // A stored CurrencyRate property wins here too, whatever the transaction date is.
            var currencyRate = transaction.Properties.TryGetDecimal("CurrencyRate");
            if (currencyRate != null)
            {
                return transaction.GetAmount() * currencyRate.Value;
            }

            // Dates after today are clamped to today before the provider is asked to convert.
            var date = (transaction.Date > DateTime.Today) ? DateTime.Today : transaction.Date;
            return currencyRates.Convert(transaction.GetAmount(), transaction.Currency.GetValueOrDefault(creditorCurrency), creditorCurrency, date);
        }

        public static VoucherType GetVoucherType([NotNull] this IVoucher voucher)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));

            if (voucher.VoucherType != VoucherType.Unspecified) return voucher.VoucherType;
            // Uses the same sign rule as GetName: an amount of zero counts as an invoice.
            if (voucher.Amount >= 0) return VoucherType.Invoice;
            return VoucherType.CreditNote;
        }



        public static string GetOrderNumber(this IVoucher v)
        {
            if (v == null) throw new ArgumentNullException(nameof(v));
            // Orders fall back to their formatted number when OrderNumber has no value; other
            // types fall back to null.
            return v.OrderNumber.GetValueOrDefault(v.VoucherType == VoucherType.Order ? v.NumberFormatted : null);
        }


        public static Voucher AddToProperties([NotNull] this Voucher voucher, string key, bool? value)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            // Booleans are stored as bool.TrueString or bool.FalseString, and null is passed
            // through. The result of AddOrCreate is stored back into Properties rather than relied
            // on to change it in place.
            voucher.Properties = voucher.Properties.AddOrCreate(key, value.HasValue ? (value.Value ? bool.TrueString : bool.FalseString) : null);
            return voucher;
        }

        public static Voucher AddToProperties([NotNull] this Voucher voucher, string key, DateTimeOffset? value)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            // The round-trip "o" format keeps fractional seconds and the offset.
            voucher.Properties = voucher.Properties.AddOrCreate(key, value?.ToInvariantCultureString("o"));
            return voucher;
        }

        public static Voucher AddToProperties([NotNull] this Voucher voucher, string key, DateTime? value)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            // The sortable "s" format drops fractional seconds and any time-zone marker.
            voucher.Properties = voucher.Properties.AddOrCreate(key, value?.ToInvariantCultureString("s"));
            return voucher;
        }

        public static Voucher AddToProperties([NotNull] this Voucher voucher, string key, decimal? value)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            // The invariant culture keeps the decimal separator the same everywhere, so a value
            // stored under CurrencyRate can be read back by GetRateToCreditorCurrency.
            voucher.Properties = voucher.Properties.AddOrCreate(key, value.ToInvariantCultureString());
            return voucher;
        }

        public static Voucher AddToProperties([NotNull] this Voucher voucher, string key, long? value)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            voucher.Properties = voucher.Properties.AddOrCreate(key, value.ToInvariantCultureString());
            return voucher;
        }

        public static Voucher AddToProperties([NotNull] this Voucher voucher, string key, string value)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            voucher.Properties = voucher.Properties.AddOrCreate(key, value);
            return voucher;
        }

        public static Voucher AddToPropertiesIfNotNullOrEmpty([NotNull] this Voucher voucher, string key, string value, bool overwrite = true)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));

            // A null or empty value is ignored, which leaves any existing entry untouched.
            if (value.IsNullOrEmpty())
                return voucher;
            // With overwrite false, a non-empty existing value is kept, but an empty existing
            // value is still replaced.
            if (!overwrite && voucher.Properties.TryGet(key).IsNotNullOrEmpty())
                return voucher;
            return voucher.AddToProperties(key, value);
        }

        public static Voucher SetSourceSystem([NotNull] this Voucher voucher, string sourceSystem)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            // Unlike AddToPropertiesIfNotNullOrEmpty, this passes a null or empty sourceSystem
            // straight to AddOrCreate.
            voucher.Properties = voucher.Properties.AddOrCreate("SourceSystem", sourceSystem);
            return voucher;
        }
    }
}
