/*
 * Reads a semicolon-separated export of open entries in code page 1252 into vouchers. Each
 * non-empty line after the first becomes one voucher, whose type follows from its invoice number
 * and amount. The vouchers are sorted newest first and handed to a Deduplicator with UseDate off,
 * and that object is what Read returns.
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
    [Obsolete("Not used")]
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class TripletexOpenEntriesCsvFileReader : IInvoiceFileReader
    {
        private static readonly CultureInfo Norwegian = new CultureInfo("nb-NO");

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            string formatted;
            using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
                formatted = reader.ReadToEnd();

            var vouchers = new List<IVoucher>();

            foreach (var line in Split(formatted.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)).Skip(1))
            {
                try
                {
                    // Dates use yyyy-MM-dd, with the due date going through the nullable parse.
                    // Amounts in columns 16 and 18 follow nb-NO rules, where a comma is the
                    // decimal separator. Columns 10 to 14 and 17 are not read.
                    var invoice = new Voucher
                    {
                        InvoiceNumber = line[0],
                        Date = line[1].ParseDateExact("yyyy-MM-dd", CultureInfo.InvariantCulture),
                        DateDue = line[2].ParseDateExactNullable("yyyy-MM-dd", CultureInfo.InvariantCulture),
                        Debtor = new Debtor
                        {
                            Number = line[3],
                            Name = line[4],
                            OrganisationNumber = line[5],
                        },
                        DepartmentCode = line[6],
                        Department = line[7],
                        ProjectCode = line[8],
                        ProjectName = line[9],
                        Currency = line[15],
                        Amount = line[16].ToDecimal(Norwegian),
                        Remainder = line[18].ToDecimal(Norwegian)
                    };

                    // A blank or non-numeric invoice number, or one that IsNullOrDefault matches
                    // against "0", marks an account entry numbered by its date as yyyyMMdd.
                    // Otherwise a negative amount such as -250 makes a credit note, and zero or
                    // above makes an invoice.
                    if (string.IsNullOrEmpty(invoice.InvoiceNumber) || !invoice.InvoiceNumber.IsNumber() || invoice.InvoiceNumber.IsNullOrDefault("0"))
                    {
                        invoice.NumberFormatted = invoice.Date.ToString("yyyyMMdd");
                        invoice.VoucherType = VoucherType.AccountVoucher;
                    }
                    else
                    {
                        invoice.NumberFormatted = invoice.InvoiceNumber;
                        invoice.VoucherType = invoice.Amount < 0 ? VoucherType.CreditNote : VoucherType.Invoice;
                    }
                    vouchers.Add(invoice);
                }
                catch (Exception exc)
                {
                    throw new Exception("Failed to parse line " + line.LineNumber + Environment.NewLine + line.GetText(), exc);
                }
            }

            return new Deduplicator(vouchers.OrderByDescending(d => d.Date)) { UseDate = false };
        }

        private static IEnumerable<CsvLine> Split(IEnumerable<string> lines)
        {
            // Counting from 1 and past empty lines keeps LineNumber equal to the file line, which
            // the error message in Read reports.
            var lineNumber = 1;
            foreach (var line in lines)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    var text = line;
                    if (text.StartsWith(";"))
                        text = "\"\"" + text; //This is the empty first field
                    yield return new CsvLine(lineNumber, text, ";", ';', "\"");
                }

                lineNumber++;
            }
        }
    }
}
