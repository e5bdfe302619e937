/*
 * Reads a comma-separated ledger export as vouchers, one record per non-blank line, and keeps only
 * records posted to the account in CustomerLedgerAccount. Reading is deferred, so the stream is
 * read in full and closed by the StreamReader only when the result is first enumerated.
 */
using Galsarix.Ics.FileFormats.Movex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats
{
    //Movex Av konsoliderte avsluttede kundereskontro layout

    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class MovexCsvFileReader
        : IInvoiceFileReader
    {
        private readonly AddressExtractor _addressExtractor;

        public MovexCsvFileReader(AddressExtractor addressExtractor)
        {
            _addressExtractor = addressExtractor;
            // Sets the default account filter. Records are compared during enumeration, so callers
            // can change the filter at any point before then.
            CustomerLedgerAccount = "1500";
        }

        public string CustomerLedgerAccount { get; set; }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            return ReadLines(stream).Where(r => r.Account == CustomerLedgerAccount);
        }

        private IEnumerable<MovexCsvRecord> ReadLines(Stream stream)
        {
            string text;
            using (var r = new StreamReader(stream, Encoding.GetEncoding(1252)))
            { text = r.ReadToEnd(); }

            int lineNumber = 1;

            // Splitting on newline and trimming also drops a trailing carriage return. Blank lines
            // are skipped and not counted, so lineNumber counts only kept lines, starting at 1.
            foreach (var l in text.Split('\n').Select(l => l.Trim()).Where(l => !string.IsNullOrEmpty(l)))
            {
                yield return new MovexCsvRecord(lineNumber, l, _addressExtractor);
                lineNumber++;
            }
        }
    }
}
