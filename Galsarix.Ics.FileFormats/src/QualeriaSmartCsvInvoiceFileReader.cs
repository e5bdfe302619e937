/*
 * Parses a CSV invoice export into vouchers with their debtors, reading the whole stream as UTF-8
 * and mapping fixed column positions on each line. It builds the full list before returning, so
 * one bad line fails the whole call with an exception that names the line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class QualeriaSmartCsvInvoiceFileReader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            string str;
            using (var reader = new StreamReader(stream, Encoding.UTF8)) { str = reader.ReadToEnd(); }

            var vouchers = new List<IVoucher>();
            // Lines are split on CRLF and numbered from 1 before the header is skipped, so the
            // numbers match the file's own line numbers. Lines with no text are dropped.
            foreach (var line in str.Split("\r\n").Select((l, i) => new CsvLine(i + 1, l)).Skip(1).Where(l => !string.IsNullOrEmpty(l.GetText())))
            {
                try
                {
                    // A line with an empty amount column is skipped rather than read as zero.
                    if (string.IsNullOrEmpty(line[20]))
                    {
                        continue;
                    }

                    // The street address joins columns 8 and 9 with a space and trims it, so an
                    // empty second part leaves no trailing space. Dates must be exactly yyyyMMdd,
                    // and a blank due date gives null. The amount uses the invariant culture, so
                    // '1234.50' reads as 1234.50.
                    vouchers.Add(new Voucher
                    {
                        NumberFormatted = line[0],
                        Kid = line[2],
                        Currency = line[4],
                        Debtor = new Debtor
                        {
                            Number = line[5],
                            Name = line[7],
                            Address = new Address
                            {
                                Address1 = (line[8] + " " + line[9]).Trim(),
                                City = line[10],
                                ZipCode = line[11],
                                CountryCode = line[13],
                            },
                            OrganisationNumber = line[14],
                        },
                        Date = line[15].ParseDateExact("yyyyMMdd"),
                        DateDue = line[16].IsNullOrWhiteSpace() ? (DateTime?)null : line[16].ParseDateExact("yyyyMMdd"),
                        DebtorReference = line[18],
                        Text = line[19],
                        Amount = line[20].ToDecimal(CultureInfo.InvariantCulture),
                    });
                }
                catch (Exception ex)
                {
                    // Wraps any parse error together with the line, keeping the original error as
                    // the inner exception.
                    throw new Exception("Failed to read line " + line, ex);
                }
            }
            return vouchers;
        }
    }
}
