/*
 * Reads a fixed-width Predator settlement file and turns it into incoming-payment vouchers for the
 * ledger. Each non-empty line becomes a PredatorSettlementRecord. All lines must carry one
 * creditor number, which must match the configured one when that is set. Records are grouped by
 * date, and each date becomes one voucher: a debtor line for the principal and a general-ledger
 * line for interest on each record, then one payment-account line balancing them.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats.Predator
{
    [Description("Eksport av betalinger fra Predator til kundens reskontro")]
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class PredatorSettlementFileReader : IInvoiceFileReader
    {
        [Description("Used to make sure files from incorrect creditors are not read")]
        public string CreditorNumber { get; set; }
        [Description("The general ledger account number of the account where the payment is received (e.g. the bank account)")]
        public string PaymentAccountNumber { get; set; }
        [Description("The general ledger account number for interest income")]
        public string InterestAccountNumber { get; set; }
        /// <summary>
        /// An iterator: nothing is read or validated until the result is enumerated, and each
        /// date's voucher is built only when requested.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // The whole stream is decoded as Windows-1252 text before parsing.
            var content = new StreamReader(stream, Encoding.GetEncoding(1252)).ReadToEnd();
            var records = new List<PredatorSettlementRecord>();
            // Splitting on '\n' and trimming '\r' handles both line-ending styles. Line numbers
            // are counted before blank lines are dropped, so they match positions in the source
            // file.
            foreach (var line in content.Split('\n')
                .Select((l, i) => new Line(i + 1, l.TrimEnd('\r')))
                .Where(l => !l.IsNullOrEmpty()))
            {
                records.Add(new PredatorSettlementRecord(line));
            }
            // An empty file, or one with only blank lines, yields no vouchers and skips every
            // check.
            if (records.Any())
            {
                var creditorNumbers = records.Select(r => r.CreditorNumber)
                    .Distinct(StringComparer.InvariantCultureIgnoreCase)
                    .ToReadOnlyCollection();
                if (creditorNumbers.Count() > 1)
                    throw new Exception("Multiple creditor numbers detected: " + string.Join(", ", creditorNumbers));
                var creditorNumber = creditorNumbers.Single();
                // Both sides are compared without leading zeros: a configured "001234" matches a
                // file field "001234" read as "1234". An empty configured number turns the check
                // off.
                if (!CreditorNumber.IsNullOrEmpty() && !creditorNumber.EqualText(CreditorNumber.TrimStart('0')))
                    throw new Exception("Incorrect creditor number detected: " + creditorNumber);

                // One voucher per date, numbered by the date's yyMMdd form, so every line of a
                // date shares that six-digit number.
                foreach (var settlementGroup in records.GroupBy(r => r.Date))
                {
                    var voucherNumber = settlementGroup.Key.ToString("yyMMdd");
                    var voucher = new Voucher
                    {
                        VoucherType = VoucherType.IncomingPayment, //Innsendt betalingsfil
                        NumberFormatted = voucherNumber,
                        Date = settlementGroup.Key
                    };
                    var transactions = new List<LedgerTransaction>();
                    foreach (var record in settlementGroup)
                    {
                        // Zero principal adds no line, and the debtor number is only required when
                        // a principal line is created.
                        if (record.PrincipalAmount != decimal.Zero)
                        {
                            var principalTransaction = new LedgerTransaction
                            {
                                VoucherNumber = voucherNumber,
                                Date = settlementGroup.Key,
                                LedgerType = LedgerType.Debtor,
                                AccountNumber = record.DebtorNumber.ThrowIfNullOrWhiteSpace("Debtor number must be specified"),
                                InvoiceNumber = record.InvoiceNumber
                            };
                            principalTransaction.SetContraAmount(record.PrincipalAmount);
                            transactions.Add(principalTransaction);
                        }
                        // The interest account only has to be configured when some record carries
                        // non-zero interest.
                        if (record.InterestAmount != decimal.Zero)
                        {
                            var interestTransaction = new LedgerTransaction
                            {
                                VoucherNumber = voucherNumber,
                                Date = settlementGroup.Key,
                                LedgerType = LedgerType.General,
                                AccountNumber = InterestAccountNumber.ThrowIfNullOrWhiteSpace("Interest account number must be configured"),
                                InvoiceNumber = record.InvoiceNumber
                            };
                            interestTransaction.SetContraAmount(record.InterestAmount);
                            transactions.Add(interestTransaction);
                        }
                    }
                    // The payment account is always required once there is at least one record.
                    var paymentTransaction = new LedgerTransaction
                    {
                        VoucherNumber = voucherNumber,
                        Date = settlementGroup.Key,
                        LedgerType = LedgerType.General,
                        AccountNumber = PaymentAccountNumber.ThrowIfNullOrWhiteSpace("Payment account number must be configured")
                    };
                    // The amount is taken from the principal and interest lines gathered so far,
                    // so it must be set before this line is added to the list, or it would count
                    // itself.
                    paymentTransaction.SetAmount(transactions.GetContraAmount());
                    transactions.Add(paymentTransaction);
                    // The voucher amount is the total of the debit side across all of its lines.
                    voucher.Amount = transactions.Sum(l => l.Debit);
                    voucher.LedgerTransactions = transactions.ToArray();
                    yield return voucher;
                }
            }
        }
    }
    /// <summary>
    /// Field positions are given as start and end columns of the fixed-width line; the ranges sit
    /// next to each other, as 1–6 followed by 7–26 shows.
    /// </summary>
    public class PredatorSettlementRecord : PredatorFileRecord
    {
        public PredatorSettlementRecord(Line line) : base(line) { }
        /// <summary>
        /// Leading zeros are stripped so zero-padded creditor numbers compare equal in the reader's
        /// check.
        /// </summary>
        public string CreditorNumber => GetField(1, 6, true).TrimStart('0');
        public string InvoiceNumber => GetField(7, 26, true);
        public string DebtorNumber => GetField(27, 46, true);
        [Description("Skyldnerens personnummer")]
        public string Ident => GetField(47, 57, true);
        /// <summary>
        /// Only a start column is given; the base record decides the date's width and format.
        /// </summary>
        public DateTime Date => GetDate(58);
        public decimal PrincipalAmount => GetDecimal(66, 77);
        public decimal InterestAmount => GetDecimal(78, 89);
        public string Kid
        {
            get
            {
                var kid = GetField(88, 107, true);
                // A KID whose control digit is invalid comes back as null rather than as the raw
                // text.
                return Galsarix.Ics.FileFormats.Kid.IsValidControlDigit(kid) ? kid : null;
            }
        }
    }
}
