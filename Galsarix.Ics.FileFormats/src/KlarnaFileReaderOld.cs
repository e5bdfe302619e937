/*
 * Converts a comma-separated export into batch vouchers. Each data line becomes a ledger
 * transaction whose account is chosen by its transaction type, and the transactions are grouped by
 * day. Each group gets a header transaction on the contra account that carries the group's total.
 * The account-number properties must be set before Read is enumerated.
 */
using System;
using System.Collections.Generic;
using Galsarix.Ics.Library;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Text;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    [Obsolete]
    public class KlarnaFileReaderOld : IInvoiceFileReader
    {
        public string SalesAccountNumber { get; set; }
        public string PaymentAccountNumber { get; set; }
        public string FeeAccountNumber { get; set; }
        public string ContraAccountNumber { get; set; }
        public LedgerType? ContraTransactionLedgerType { get; set; }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            string text;

            using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
                text = reader.ReadToEnd();


            var transactions = new List<LedgerTransaction>();
            // Row numbers are assigned before the header row is skipped, so they match the file's
            // own line numbers. Lines whose text is empty are dropped.
            foreach (var line in text.Split('\n').Select((l, i) => new CsvLine(i + 1, l, ",")).Skip(1).Where( l => !l.GetText().IsNullOrEmpty()))
            {
                // The columns are the date as yyyy-MM-dd, the transaction type, the amount in
                // invariant format, and a description that is appended to the text.
                var date = line[0].ParseDateExact("yyyy-MM-dd");
                var transactionType = line[1];
                var amount = line[2].ToDecimal(CultureInfo.InvariantCulture);

                // The voucher number is the day in yyyyMMdd form, and this is what later groups
                // transactions into one voucher per day.
                var trans = new LedgerTransaction
                {
                    Date = date,
                    VoucherNumber = date.ToString("yyyyMMdd"),
                    LedgerType = LedgerType.Open,
                    AccountNumber = GetAccountNumber(transactionType),
                    Text = transactionType + " " + line[3]
                };

                trans.SetContraAmount(amount);
                transactions.Add(trans);
            }

            // The whole file is parsed before this loop, so a bad line or an unknown type throws
            // before any voucher is yielded.
            foreach (var filegrp in transactions.GroupBy(t => t.VoucherNumber))
            {
                var groupTransactions = filegrp.ToList();
                // Every transaction in a group shares one date, because the group key was built
                // from it, so the header date and the voucher's Max date agree.
                var headerTrans = new LedgerTransaction
                {
                    Date = groupTransactions.MostFrequent(t => t.Date),
                    AccountNumber = this.ContraAccountNumber,
                    LedgerType = this.ContraTransactionLedgerType.GetValueOrDefault(LedgerType.Open),
                    Text = "Klarna import",
                    VoucherNumber = filegrp.Key
                };
                // The header gets the group's summed amount through SetContraAmount, the same call
                // each line used for its own amount.
                headerTrans.SetContraAmount(groupTransactions.Sum(t => t.GetAmount()));
                groupTransactions.Add(headerTrans);

                yield return new Voucher
                {
                    VoucherType = VoucherType.BatchSummary,
                    Date = groupTransactions.Max(t => t.Date),
                    LedgerTransactions = groupTransactions.ToArray(),
                    Amount = headerTrans.GetAmount(),
                    NumberFormatted = filegrp.Key
                };
            }
        }

        string GetAccountNumber(string text)
        {
            if (string.IsNullOrEmpty(text))
                throw new ArgumentNullException(nameof(text));

            // Any other transaction type throws and stops the import, and an empty one throws
            // ArgumentNullException above.
            if (text.EqualText("Försäljning"))
                return PaymentAccountNumber;
            else if (text.EqualText("Retur/rabatt") || text.EqualText("Återföring"))
                return SalesAccountNumber;
            else if (text.EqualText("Factoringavgift") || text.EqualText("Sen-returavgift") || text.EqualText("Förlängd kredittidsavgift"))
                return FeeAccountNumber;
            else
                throw new Exception("Unknown transaction type: " + text);
        }
    }
}
