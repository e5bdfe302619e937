/*
 * Turns a tab-separated invoice export into vouchers, one per non-blank line, each carrying its
 * debtor. Columns are read by fixed position, and the invoice address text from two columns goes
 * through the address extractor. Dates and amounts are parsed as Norwegian-culture text by
 * ReadDate and ReadDecimal. Read is lazy: nothing is taken from the stream until the result is
 * enumerated, and then the whole stream is read at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class NorvanoInvoiceFileReader : IInvoiceFileReader
    {
        private readonly AddressExtractor _addressExtractor;
        private readonly Encoding _encoding;

        /// <summary>
        /// nb-NO puts the day first and uses a comma as decimal separator, so '1234,50' parses as
        /// 1234.50.
        /// </summary>
        private readonly CultureInfo _norwegian = CultureInfo.GetCultureInfo("nb-NO");

        public NorvanoInvoiceFileReader()
            : this(Encoding.UTF8, new AddressExtractor())
        {
        }

        public NorvanoInvoiceFileReader(Encoding encoding, AddressExtractor addressExtractor)
        {
            _encoding = encoding;
            _addressExtractor = addressExtractor;
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            string input;
            // Disposing the StreamReader also closes the caller's stream.
            using (var reader = new StreamReader(stream, _encoding)) { input = reader.ReadToEnd(); }

            // Splitting on '\n' here and trimming '\r' from each line below accepts both LF and
            // CRLF line endings.
            var lines = input.Split('\n');
            foreach (var line in lines)
            {
                if (line.IsNullOrWhiteSpace())
                {
                    continue;
                }
                // Columns up to 14 are indexed directly, while columns from 16 up are read through
                // TryGet instead.
                var tabSplit = line.Trim('\r').SplitCsv("\\t", '\t', true, '"');
                // Columns 2 and 3 are joined with a line break, so the extractor sees a two-line
                // address.
                var invoiceAddress = _addressExtractor.Extract(tabSplit[2] + Environment.NewLine + tabSplit[3]);
                var debtor = new Debtor
                    {
                        Name = tabSplit[0].TrimAndReplaceWhiteSpace(),
                        Address = invoiceAddress.AsAddress(),
                        Email = tabSplit[10].TrimAndReplaceWhiteSpace(),
                        Number = tabSplit[14],
                        CustomerGroup = tabSplit.TryGet(17),
                        CellPhone = tabSplit.TryGet(18),
                        OrganisationNumber = tabSplit.TryGet(19),
                    };
                // An empty date column falls back to today and an empty total falls back to zero.
                // Due date, VAT and net amount stay null when their columns are empty.
                var voucher = new Voucher
                    {
                        Debtor = debtor,
                        Text = tabSplit[1].TrimAndReplaceWhiteSpace(),
                        Date = ReadDate(tabSplit[4]).GetValueOrDefault(DateTime.Today),
                        DateDue = ReadDate(tabSplit[5]),
                        DebtorReference = tabSplit[6].TrimAndReplaceWhiteSpace(),
                        VatAmount = ReadDecimal(tabSplit[7]),
                        NetAmount = ReadDecimal(tabSplit[8]),
                        Amount = ReadDecimal(tabSplit[9]).GetValueOrDefault(),
                        CreditInvoiceNumber = tabSplit[12],
                        NumberFormatted = tabSplit[13],
                        Kid = tabSplit.TryGet(16),
                        Currency = tabSplit.TryGet(20)
                    };
                yield return voucher;
            }
        }

        /// <summary>
        /// Returns null for null or empty text; any other text that is not a valid nb-NO date makes
        /// DateTime.Parse throw.
        /// </summary>
        public DateTime? ReadDate(string str)
        {
            if (string.IsNullOrEmpty(str)) { return null; }
            return DateTime.Parse(str.TrimAndReplaceWhiteSpace(), _norwegian);
        }
        /// <summary>
        /// Same rule as ReadDate: null for null or empty text, otherwise an nb-NO number that must
        /// parse or decimal.Parse throws.
        /// </summary>
        public decimal? ReadDecimal(string str)
        {
            if (string.IsNullOrEmpty(str)) { return null; }
            return decimal.Parse(str.TrimAndReplaceWhiteSpace(), _norwegian);
        }
    }
}
