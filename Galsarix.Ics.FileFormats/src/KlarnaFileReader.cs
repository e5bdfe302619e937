/*
 * Converts a Klarna CSV export into ledger vouchers, one per transaction date. Each data line
 * becomes a debit LedgerTransaction whose account GetAccountNumber picks from the transaction
 * type. Each day's lines then get an extra contra transaction on ContraAccountNumber, built from
 * their summed amount. Read is an iterator, so the stream is read only when the result is first
 * enumerated and must stay open until then.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class KlarnaFileReader : IInvoiceFileReader
    {
        public string SalesAccountNumber { get; set; }

        public string PaymentAccountNumber { get; set; }

        public string FeeAccountNumber { get; set; }

        public string ContraAccountNumber { get; set; }

        public LedgerType? ContraTransactionLedgerType { get; set; }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            string text;
            // The text is decoded with code page 1252, and the non-ASCII type names matched in
            // GetAccountNumber rely on that decoding.
            using (var textReader = new StreamReader(stream, System.Text.Encoding.GetEncoding(1252)))
            {
                text = textReader.ReadToEnd();
            }

            var ledgerTransactions = new List<LedgerTransaction>();
            // Lines get one-based numbers for CsvLine, the first line is skipped as a header, and
            // blank lines are dropped; the columns are date, type, amount and title.
            foreach (var line in text
                .Split('\n')
                .Select((l, i) => new CsvLine(i + 1, l, ",", ',', "\""))
                .Skip(1)
                .Where(l => !l.GetText().IsNullOrEmpty()))
            {
                var date = line[0].ParseDateExact("yyyy-MM-dd");
                var type = line[1];
                // Amounts are parsed with the invariant culture, so a dot is the decimal
                // separator.
                var amount = line[2].ToDecimal(System.Globalization.CultureInfo.InvariantCulture);
                var title = line[3];

                // The voucher number is the date as yyyyMMdd, and the grouping below uses it to
                // put all lines of one day into one voucher.
                var ledgerTransaction = new LedgerTransaction
                {
                    Date = date,
                    VoucherNumber = date.ToString("yyyyMMdd"),
                    LedgerType = LedgerType.Debit,
                    AccountNumber = GetAccountNumber(type),
                    Text = type + " " + title
                };
                ledgerTransaction.SetContraAmount(amount);

                ledgerTransactions.Add(ledgerTransaction);
            }

            foreach (var grouping in ledgerTransactions.GroupBy(t => t.VoucherNumber))
            {
                var list = grouping.ToList();

                // The contra line takes the group's most frequent date, uses debit when
                // ContraTransactionLedgerType is null, and gets its amount from the sum of the
                // group's amounts.
                var contraLedgerTransaction = new LedgerTransaction
                {
                    Date = list.MostFrequent(t => t.Date),
                    AccountNumber = ContraAccountNumber,
                    LedgerType = ContraTransactionLedgerType ?? LedgerType.Debit,
                    Text = "Klarna import",
                    VoucherNumber = grouping.Key
                };
                contraLedgerTransaction.SetContraAmount(list.Sum(t => t.GetAmount()));

                list.Add(contraLedgerTransaction);

                // The voucher amount is taken from the contra line, and its date is the latest
                // date in the group.
                yield return new Voucher
                {
                    VoucherType = VoucherType.Ledger,
                    Date = list.Max(t => t.Date),
                    LedgerTransactions = list.ToArray(),
                    Amount = contraLedgerTransaction.GetAmount(),
                    NumberFormatted = grouping.Key
                };
            }
        }

        /// <summary>
        /// Maps the transaction type text to a configured account; empty text throws
        /// ArgumentNullException, and any type not listed throws, which stops the enumeration.
        /// </summary>
        private string GetAccountNumber(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentNullException(nameof(text));
            }

            if (text.EqualText("Försäljning"))
            {
                return PaymentAccountNumber;
            }

            if (text.EqualText("Retur/rabatt") || text.EqualText("Återföring"))
            {
                return SalesAccountNumber;
            }

            if (text.EqualText("Factoringavgift") || text.EqualText("Sen-returavgift") || text.EqualText("Förlängd kredittidsavgift"))
            {
                return FeeAccountNumber;
            }

            throw new Exception("Unknown transaction type: " + text);
        }
    }
}
