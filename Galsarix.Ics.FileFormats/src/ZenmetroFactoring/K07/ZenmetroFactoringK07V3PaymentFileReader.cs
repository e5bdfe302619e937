/*
 * Turns a K07 payment file into customer vouchers. Each text line becomes a payment record. A type
 * 1 record opens a new voucher, and the type 2 and type 3 records after it add invoice, discount,
 * fee, interest and customer transactions to that latest voucher. The most recent type 1 record is
 * the shared state: every later record takes its currency, date and voucher number from it. A type
 * 2 or 3 record that comes before any type 1 record therefore stops the read. The finished list is
 * validated unless SkipValidation is set.
 */
using Galsarix.Ics.FileFormats.VoucherValidation;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats.ZenmetroFactoring.K07
{
    [DisplayName("ZENMETRO Factoring K07 v3 Betalingsinformasjon")]
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class ZenmetroFactoringK07V3PaymentFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Needed only when a type 1 record has a nonzero amount. Read then throws if it is null or
        /// whitespace, so a file without such payments can be read without it.
        /// </summary>
        [System.ComponentModel.Description("The amount paid be the customer is debited this account. Normally an account for debt to ZENMETRO.")]
        public string ContraAccountNumber { get; set; }
        /// <summary>
        /// Checked the same way, but only when a type 2 record has a nonzero discount amount.
        /// </summary>
        public string DiscountAccountNumber { get; set; }
        /// <summary>
        /// Used as the account for type 3 records with transaction code 67.
        /// </summary>
        public string FeeCostAccountNumber { get; set; }
        /// <summary>
        /// Used as the account for type 3 records with transaction code 68.
        /// </summary>
        public string InterestCostAccountNumber { get; set; }
        /// <summary>
        /// When true, Read returns the vouchers without passing them through Validation.
        /// </summary>
        public bool SkipValidation { get; set; }

        /// <summary>
        /// Reads the whole stream and builds the full list before returning. Any rejected record
        /// therefore fails the call before a single voucher reaches the caller. Disposing the
        /// StreamReader also disposes the stream passed in.
        /// </summary>
        public IEnumerable<IVoucher> Read([NotNull]Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                // Splitting on line feeds and dropping empty entries skips blank lines. The
                // lineNumber i + 1 is the position among the non-empty lines that are kept.
                var records = reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select((line, i) => new ZenmetroFactoringK07V3PaymentRecord(line, lineNumber: i + 1)).ToReadOnlyCollection();

                var vouchers = new List<Voucher>();
                // Holds the latest type 1 record and stays null until the first one is seen.
                ZenmetroFactoringK07V3PaymentRecord currentPayment = null;

                foreach (var entry in records)
                {
                    // A type 1 record starts a new voucher. It is numbered by the record's payment
                    // number and dated by its value date, or by today when that date is missing.
                    if (entry.RecordType == "1")
                    {
                        currentPayment = entry;

                        var voucher = new Voucher
                        {
                            VoucherType = VoucherType.Customer,
                            NumberFormatted = currentPayment.Innbetalingsnummer,
                            Date = currentPayment.ValueDate ?? DateTime.Today,
                            Debtor = new Debtor
                            {
                                Number = currentPayment.KundensDebitorNummer
                            },
                            Currency = currentPayment.CurrencyCode,
                            Text = currentPayment.Text
                        };

                        // A zero payment amount leaves LedgerTransactions unassigned here.
                        // Otherwise the paid amount is posted to the contra account as the
                        // voucher's first transaction.
                        if (currentPayment.Amount != 0.0m)
                        {
                            var paymentTransaction = new LedgerTransaction
                            {
                                Currency = currentPayment.CurrencyCode,
                                Date = currentPayment.ValueDate ?? DateTime.Today,
                                AccountNumber = ContraAccountNumber.ThrowIfNullOrWhiteSpace(nameof(ContraAccountNumber) + " must be specified"),
                                LedgerType = LedgerType.Payment,
                                Text = currentPayment.Text,
                                VoucherNumber = currentPayment.Innbetalingsnummer
                            };
                            paymentTransaction.SetContraAmount(currentPayment.Amount);
                            voucher.LedgerTransactions = new[] { paymentTransaction };
                        }

                        vouchers.Add(voucher);

                        continue;
                    }

                    // Only non-type-1 records reach this point. Without a preceding payment there
                    // is no voucher to append to, so the read stops.
                    if (currentPayment == null)
                    {
                        throw new Exception($"Unexpected record type {entry.RecordType} when there is no current payment");
                    }

                    // A matched post can add up to two transactions, and each one is skipped when
                    // its amount is zero. The invoice amount goes on the customer's own debtor
                    // number with the invoice number, and the discount goes on
                    // DiscountAccountNumber.
                    if (entry.RecordType == "2")
                    {
                        var matched = new ZenmetroFactoringK07V3PaymentSpecificationMatchedPostRecord(entry);

                        if (matched.InvoiceAmount != 0.0m)
                        {
                            var invoiceTransaction = new LedgerTransaction
                            {
                                Currency = currentPayment.CurrencyCode,
                                Date = currentPayment.ValueDate ?? DateTime.Today,
                                VoucherNumber = currentPayment.Innbetalingsnummer,
                                AccountNumber = matched.KundensDebitorNummer,
                                LedgerType = LedgerType.Customer,
                                InvoiceNumber = matched.InvoiceNumber,
                                Text = matched.Text
                            };
                            invoiceTransaction.SetContraAmount(matched.InvoiceAmount);
                            // vouchers.Last() is the voucher built for currentPayment, because
                            // each type 1 record adds its voucher before any later record is
                            // handled.
                            vouchers.Last().LedgerTransactions = vouchers.Last().LedgerTransactions.AddArray(invoiceTransaction);
                        }

                        if (matched.DiscountAmount != 0.0m)
                        {
                            var discountTransaction = new LedgerTransaction
                            {
                                Currency = currentPayment.CurrencyCode,
                                Date = currentPayment.ValueDate ?? DateTime.Today,
                                VoucherNumber = currentPayment.Innbetalingsnummer,
                                AccountNumber = DiscountAccountNumber.ThrowIfNullOrWhiteSpace(nameof(DiscountAccountNumber) + " must be specified"),
                                LedgerType = LedgerType.Payment,
                                InvoiceNumber = matched.InvoiceNumber,
                                Text = matched.Text
                            };
                            discountTransaction.SetContraAmount(matched.DiscountAmount);
                            vouchers.Last().LedgerTransactions = vouchers.Last().LedgerTransactions.AddArray(discountTransaction);
                        }

                        continue;
                    }

                    // A created post always adds exactly one transaction, even for a zero amount.
                    // The transaction code picks the account: 41 uses the customer's debtor
                    // number, 67 the fee account and 68 the interest account. Any other code stops
                    // the read with NotSupportedException.
                    if (entry.RecordType == "3")
                    {
                        var created = new ZenmetroFactoringK07V3PaymentSpecificationCreatedPostRecord(entry);

                        var transaction = new LedgerTransaction
                        {
                            Currency = currentPayment.CurrencyCode,
                            Date = currentPayment.ValueDate ?? DateTime.Today,
                            VoucherNumber = currentPayment.Innbetalingsnummer,
                            Text = created.Text
                        };

                        if (created.Transkode == "41")
                        {
                            transaction.AccountNumber = created.KundensDebitorNummer;
                            transaction.LedgerType = LedgerType.Customer;
                        }
                        else if (created.Transkode == "67")
                        {
                            transaction.AccountNumber = FeeCostAccountNumber;
                            transaction.LedgerType = LedgerType.Payment;
                        }
                        else if (created.Transkode == "68")
                        {
                            transaction.AccountNumber = InterestCostAccountNumber;
                            transaction.LedgerType = LedgerType.Payment;
                        }
                        else
                        {
                            throw new NotSupportedException($"Unsupported transaction code {created.Transkode}. Text: {created.Text}");
                        }

                        transaction.SetContraAmount(created.Amount);

                        vouchers.Last().LedgerTransactions = vouchers.Last().LedgerTransactions.AddArray(transaction);

                        continue;
                    }

                    // Any approved-discount record ends the whole read with an exception, so a
                    // file that contains one yields no vouchers.
                    if (entry.RecordType == "4")
                    {
                        var approveCheck = new ZenmetroFactoringK07V3PaymentSpecificationApprovedDiscountRecord(entry);
                        throw new NotImplementedException($"Unsupported record type {entry.RecordType} (godkjent rabatt)");
                    }
                }

                // Records whose type is not 1 to 4 match no branch above and are passed over.
                // Validation runs on the complete list only after every record has been handled.
                if (!SkipValidation)
                {
                    Validation.Validate(vouchers).CheckForSuccess(false);
                }

                return vouchers;
            }
        }
    }
}
