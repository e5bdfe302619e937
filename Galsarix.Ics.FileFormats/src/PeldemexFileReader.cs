/*
 * Reads semicolon-separated, Windows-1252 encoded rows into vouchers. The header row is skipped.
 * Each following row yields one voucher, holding debtor number, name and address, voucher number,
 * dates and amount.
 */
namespace Galsarix.Ics.FileFormats
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.IO;
    using System.Collections.Generic;

    using Library;


    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class PeldemexFileReader : IInvoiceFileReader
    {
        private static readonly CultureInfo Norwegian = CultureInfo.GetCultureInfo("nb-NO");

        /// <summary>
        /// This is an iterator, so nothing is read until the result is enumerated. The reader, and
        /// with it the stream, is disposed when enumeration ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                reader.ReadLine(); // skip header row

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Fields may be enclosed in double quotes.
                    var cols = line.SplitCsv(";", ';', true, '"');

                    // The voucher number is parsed as a double with nb-NO and truncated, so "12,7"
                    // gives 12. Dates need a literal slash, as in "05/03/2015". The amount
                    // "1234,50" gives 1234.50.
                    yield return new Voucher
                                     {
                                         Debtor = new Debtor
                                                      {
                                                          Number = cols[0],
                                                          Name = cols[1],
                                                          Address = new Address
                                                                        {
                                                                            Address1 = cols[2],
                                                                            Address2 = cols[3],
                                                                            ZipCode = cols[4],
                                                                            City = cols[5]
                                                                        }
                                                      },
                                         Number = (int) double.Parse(cols[6], Norwegian), // double: "internt blankfeltnr"
                                         Date = DateTime.ParseExact(cols[7], @"dd\/MM\/yyyy", Norwegian),
                                         DateDue = DateTime.ParseExact(cols[8], @"dd\/MM\/yyyy", Norwegian),
                                         Amount = Convert.ToDecimal(cols[9], Norwegian)
                                     };
                }
            }
        }
    }
}
