/*
 * Turns a comma-separated Concorde invoice export into vouchers and adds debtor details taken from
 * customer files in a configured folder. Read loads the debtor map first, then maps each non-blank
 * invoice row to a Voucher. It uses the stored debtor when the row's number is known and otherwise
 * builds a bare one from the row. Both kinds of file go through the same line splitter, which
 * decodes code page 850 and takes double quotes as the field qualifier.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats.Concorde
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class ConcordeInvoiceFileReader : IInvoiceFileReader
    {
        private readonly Encoding _encoding = Encoding.GetEncoding(850);
        private readonly IFormatProvider _norwegian = CultureInfo.GetCultureInfo("nb-NO");

        private Dictionary<string, Debtor> _debtors;

        public string DebtorFilesFolder { get; set; }

        public string DebtorFilesFilter { get; set; }

        public void ReadDebtors()
        {
            // The map survives between calls, so a later read adds to or overwrites earlier
            // debtors rather than starting empty.
            _debtors = _debtors ?? new Dictionary<string, Debtor>();
            // Files are processed oldest first by last write time, so a debtor number found in
            // several files ends up with the row from the most recently written file. The filter
            // goes through GetValueOrDefault with KUNDER*.WKS as its fallback.
            foreach (string file in Directory.GetFiles(DebtorFilesFolder, DebtorFilesFilter.GetValueOrDefault("KUNDER*.WKS")).OrderBy(f => new FileInfo(f).LastWriteTime))
            {
                foreach (var csv in ReadLines(file))
                {
                    var debtor = new Debtor
                    {
                        Number = csv[0],
                        Name = csv[1],
                        Address = new Address
                        {
                            Address1 = csv[2].GetValueOrDefault(csv[3]),
                            ZipCode = csv[4],
                            City = csv[5]
                        },
                        CustomerGroup = csv[16],
                        Phone = csv[20].GetValueOrDefault(csv[21]),
                        CellPhone = csv[22]
                    };
                    _debtors[debtor.Number] = debtor;
                }
            }
        }

        /// <summary>
        /// Because this is an iterator, nothing runs, ReadDebtors included, until the caller starts
        /// enumerating.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            ReadDebtors();

            foreach (var csv in ReadLines(stream))
            {
                // 0. Bokføringsdato,
                // 1. Forfallsdato,
                // 2. Debitornr,
                // 3. Navn,
                // 4. Bilagsnr,
                // 5. Type,
                // 6. KID,
                // 7. Valutakode,
                // 8. Beløp i Valuta,
                // 9. Avdelingsnr,
                // 10. Avregningsnr,
                // 11. Reskontrokonto,
                // 12. Regnskapskonto,
                // 13. Discountberegning,
                // 14. Avdelingsnummer,
                // 15. Computeroption,
                // 16. Selgerkode,
                // 17. Dim,
                // 18. Pre-auth,
                // 19. Faktura tekst

                string debtorNumber = csv[2];
                var debtor = !_debtors.ContainsKey(debtorNumber)
                    ? new Debtor { Number = debtorNumber, Name = csv[3] }
                    : _debtors[debtorNumber];

                yield return new Voucher
                {
                    Debtor = debtor,
                    Date = ParseDate(csv[0]),
                    DateDue = ParseDate(csv[1]),
                    NumberFormatted = csv[4],
                    Currency = csv[7].IsNullOrDefault("0") ? "NOK" : csv[7],
                    Amount = decimal.Parse(csv[8], CultureInfo.InvariantCulture),
                    DepartmentCode = csv[14].IsNullOrDefault("0") ? null : csv[14],
                    SalesPerson = csv[16]
                };
            }
        }

        private DateTime ParseDate(string date) => DateTime.ParseExact(date, "dd.MM.yy", _norwegian);

        private IEnumerable<CsvLine> ReadLines(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                // ReadLines(Stream) reads the whole stream to a string before it returns, so
                // closing the file here does not break the lazily evaluated query it hands back.
                return ReadLines(stream);
            }
        }

        private IEnumerable<CsvLine> ReadLines(Stream stream)
        {
            string s;
            using (var r = new StreamReader(stream, _encoding))
            {
                s = r.ReadToEnd();
            }

            // Line numbers are counted before blank lines are dropped, and Trim also strips the
            // carriage return of CRLF endings. For "a\r\n\r\nb" the rows get numbers 1 and 3.
            return s.Split('\n')
                .Select((l, i) => new Line(i + 1, l.Trim()))
                .Where(l => !string.IsNullOrEmpty(l.Text))
                .Select(l => new CsvLine(l.Number, l.Text, ",", ',', "\""));
        }

    }
}
