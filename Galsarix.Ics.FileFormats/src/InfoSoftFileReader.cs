/*
 * Reads a semicolon-separated CP1252 file into vouchers, one per data line, taking each field from
 * a fixed column position. The first line is skipped as a header, and reading stops at the first
 * empty line. Each row's two address columns are joined with a newline and passed to the injected
 * AddressExtractor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class InfoSoftFileReader : IInvoiceFileReader
    {
        private readonly AddressExtractor _addressExtractor;

        public InfoSoftFileReader(AddressExtractor addressExtractor)
        {
            _addressExtractor = addressExtractor;
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            List<IVoucher> list = new List<IVoucher>();

            string line;
            int lineNumber = 0;
            using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    lineNumber++;
                    // Lines holding only whitespace are skipped without ending the loop.
                    if (lineNumber > 1 && line.Trim().Length > 0)
                    {
                        string[] columns = line.SplitCsv(";", ';', true, '"');

                        Debtor debtor = new Debtor
                        {
                            Number = columns[2],
                            Name = columns[5],
                            Address = this._addressExtractor.Extract(columns[12] + Environment.NewLine + columns[13], false).AsAddress()
                        };

                        // The period dates are parsed with the current culture and then written
                        // into DebtorReference as "ddMMyy-ddMMyy".
                        DateTime periodFrom = DateTime.Parse(columns[19]);
                        DateTime periodTo = DateTime.Parse(columns[20]);

                        // The amount is column 21 plus column 22 divided by 100, e.g. 150 and 25
                        // give 150.25. Each row needs at least 64 columns, since column 63 holds
                        // the invoice number.
                        Voucher voucher = new Voucher
                        {
                            NumberFormatted = columns[63],
                            Date = Convert.ToDateTime(columns[17]),
                            DateDue = Convert.ToDateTime(columns[18]),
                            Amount = Convert.ToDecimal(columns[21]) + Convert.ToDecimal(columns[22]) / 100,
                            Kid = columns[24],
                            Currency = columns[58],
                            Debtor = debtor,
                            DebtorReference = periodFrom.ToString("ddMMyy") + "-" + periodTo.ToString("ddMMyy")
                        };

                        list.Add(voucher);
                    }
                }

            return list.ToArray();
        }
    }
}
