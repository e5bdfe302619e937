using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Galsarix.Ics.FileFormats.Mamut;
using Galsarix.Ics.Library;
using Unity;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Reads GBAT10 transaction files (semicolon separated, one posting line each). The lines of
    /// one file voucher number make one voucher: the customer ledger line when there is one,
    /// otherwise the first line, carrying all the lines as its ledger transactions.
    /// </summary>
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class Gbat10FileReader : IInvoiceFileReader
    {
        private readonly Encoding _encoding;

        public Gbat10FileReader()
            : this(Encoding.GetEncoding(1252))
        {
        }

        [InjectionConstructor]
        public Gbat10FileReader(Encoding encoding)
        {
            _encoding = encoding;
        }

        /// <summary>
        /// Numbers every voucher by its file voucher number instead of its invoice number.
        /// </summary>
        public bool AlwaysUseFileVoucherNumber { get; set; }

        /// <summary>
        /// The account whose lines are customer ledger lines; without it the standard accounts
        /// decide.
        /// </summary>
        public string CustomerLedgerAccountNumber { get; set; }

        protected virtual Gbat10FileRecord CreateGbat10FileRecord(string fileIdentification, Line line, string[] cols)
        {
            return new Gbat10FileRecord(fileIdentification, line.Number, cols, AlwaysUseFileVoucherNumber, CustomerLedgerAccountNumber, false);
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            string text;
            using (var reader = new StreamReader(stream, _encoding))
                text = reader.ReadToEnd();

            // The file is identified by its content, so a renamed file is still known.
            var fileIdentification = text.HashSha256();
            // Every record starts with GBAT10, so a line break inside a field (a multi-line address)
            // does not end the record.
            var records = Regex.Split(text.TrimEnd('\r', '\n'), "\r?\n(?=GBAT10)")
                .Select((l, i) => new Line(i + 1, l))
                .Where(l => !l.Text.IsNullOrWhiteSpace())
                .Select(l => CreateGbat10FileRecord(fileIdentification, l, l.Text.SplitCsv(";", ';')))
                .ToList();

            foreach (var group in records.GroupBy(r => r.FileVoucherNumberString))
            {
                var voucher = group.FirstOrDefault(r => r.LedgerType == LedgerType.CustomerLedger) ?? group.First();
                voucher.LedgerTransactions = group.Cast<ILedgerTransaction>().ToArray();
                yield return (IVoucher)voucher;
            }
        }
    }
}
