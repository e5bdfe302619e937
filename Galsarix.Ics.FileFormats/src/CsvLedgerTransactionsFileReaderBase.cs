/*
 * Base for readers that turn CSV ledger rows into vouchers. Subclasses implement Read and use the
 * settings and helpers here. ToDecimalNullable parses amounts with NumberFormatCultureName or the
 * invariant culture, FixEmptyFirstColums prefixes a line whose first column is empty, and
 * ToVouchers groups transactions by voucher number into memorial vouchers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;


namespace Galsarix.Ics.FileFormats
{
    public abstract class CsvLedgerTransactionsFileReaderBase : IInvoiceFileReader
    {
        public abstract IEnumerable<IVoucher> Read(Stream stream);

        protected decimal? ToDecimalNullable(string amount)
        {
            // Empty or null text gives null; an unknown culture name makes the CultureInfo
            // constructor throw.
            if (!string.IsNullOrEmpty(amount))
                return amount.ToDecimalNullable(NumberFormatCultureName.IsNotNullOrEmpty() ? new CultureInfo(NumberFormatCultureName) : CultureInfo.InvariantCulture);
            return null;
        }

        public bool AllowEmptyVoucherNumber { get; set; }
        public bool HasNoHeaders { get; set; }
        public int? StartRowIndex { get; set; }
        public bool AllowDifference { get; set; }
        public string DateFormat { get; set; }
        public string NumberFormatCultureName { get; set; }
        public bool FixEmptyFirstColumns { get; set; }

        protected virtual string FixEmptyFirstColums(string line)
        {
            // When the option is on, a line whose trimmed text starts with ';' gets "" in front,
            // so ;x;y becomes "";x;y and its first column is an explicit empty qualified field.
            return FixEmptyFirstColumns && line != null && line.Trim().StartsWith(";") ? "\"\"" + line : line;
        }

        protected virtual IEnumerable<IVoucher> ToVouchers(List<LedgerTransaction> ledgerTransactions)
        {
            var result = new List<IVoucher>();
            // Each voucher number becomes one voucher. Unless AllowDifference is set, its amounts
            // must sum to 0, as with +100 and -100. The voucher takes the latest transaction date
            // and the Kid from TrySelectSingleDistinctWhereNotNullOrWhitespace. Any failure is
            // rethrown naming the voucher number.
            foreach (var g in ledgerTransactions.GroupBy(l => l.VoucherNumber))
            {
                try
                {
                    if (!AllowDifference && g.Sum(l => l.GetAmount()) != 0)
                        throw new Exception("Sum should be 0, was " +  g.Sum(l => l.GetAmount()) + ". Number of transactions: " + g.Count()+ Environment.NewLine + string.Join(Environment.NewLine, g.Select(l => l.AccountNumber + " " + l.GetAmount()).ToArray()));
                    var voucher = new Voucher
                    {
                        VoucherType = VoucherType.MemorialVoucher,
                        Date = g.Max(l => l.Date),
                        LedgerTransactions = g.ToArray(),
                        Kid = g.TrySelectSingleDistinctWhereNotNullOrWhitespace(l => l.Kid)
                    };
                    voucher.SetNumberFormatted(g.Key, !this.AllowEmptyVoucherNumber);
                    result.Add(voucher);
                }
                catch (Exception exception)
                {
                    throw new Exception("Failed to generate voucher " + g.Key, exception);
                }
            }
            return result;
        }
    }
}
