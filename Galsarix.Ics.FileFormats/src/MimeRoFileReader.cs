/*
 * Parses a Windows-1252 text stream of delimited lines into vouchers. The first line is a header
 * and is skipped, and each later line becomes one voucher. Each voucher is built lazily as the
 * caller enumerates. Fields are read by position: debtor number and name, formatted number, text,
 * date, amount and due date. Fields 0 and 3 are never read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Galsarix.Ics.Library;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    [Obsolete]
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class MimeRoFileReader : IInvoiceFileReader
    {
        private static readonly CultureInfo Norwegian = CultureInfo.GetCultureInfo("nb-NO");

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // Read is an iterator, so the reader opens only on the first MoveNext. It is disposed,
            // closing the caller's stream, when enumeration ends or the enumerator is disposed.
            using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                // Skip first line.
                reader.ReadLine();

                string fileLine;
                while ((fileLine = reader.ReadLine()) != null)
                {
                    string[] texts = fileLine.SplitCsv();
                    
                    yield return new Voucher
                    {
                        Debtor = new Debtor {Number = texts[1], Name = texts[2]},
                        NumberFormatted = texts[4],
                        Text = texts[5],
                        Date = DateTime.ParseExact(texts[6], "yyMMdd", Norwegian),
                        Amount = Convert.ToDecimal(texts[7], Norwegian),
                        DateDue = DateTime.ParseExact(texts[8], "yyMMdd", Norwegian)
                    };
                }
            }
        }
    }
}
