/*
 * Reads a semicolon-separated invoice export in code page 1252 and builds one voucher per invoice
 * number. Rows are grouped by invoice number: the first row for a number supplies debtor, date,
 * due date and text, and every row, that first one included, adds one invoice line. After the
 * whole stream is read, each voucher's net is summed from its lines and VAT is charged at the
 * single VatRate.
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
    [Obsolete("This does not contain all data, and is therefore not used")]
    public class ToleranceNavisionFakturaInvoiceFileReader : IInvoiceFileReader
    {
        public ToleranceNavisionFakturaInvoiceFileReader()
        {
            // VatRate is stored as a fraction, 25/100 = 0.25; it and the 14-day payment term are
            // applied alike to every invoice read.
            VatRate = 25 / 100M;
            PaymentDays = 14;
        }

        public decimal VatRate { get; set; }
        public int PaymentDays { get; set; }

        /// <summary>
        /// This is an iterator, so nothing is read until the result is enumerated. Vouchers come
        /// out in the dictionary's enumeration order, which is not promised to follow the file.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var invoices = new Dictionary<string, Voucher>();

            using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                var lineNumber = 0;
                string? csvLine;
                while ((csvLine = reader.ReadLine()) != null)
                {
                    lineNumber++;
                    if (lineNumber == 1) //Headers
                        continue;

                    var line = new CsvLine(lineNumber, csvLine, ";", ';', "\"");

                    var invoiceNumber = line[1];
                    Voucher invoice;

                    // Columns 0, 2 to 6 and 12 are read only from the first row of each invoice
                    // number; later rows for that number contribute just their line columns.
                    if (invoices.ContainsKey(invoiceNumber))
                        invoice = invoices[invoiceNumber];
                    else
                    {
                        var invoiceDate = line[2];
                        DateTime date;
                        try
                        {
                            // "HH" is the 24-hour clock, matching the timestamps in the file.
                            date = DateTime.ParseExact(invoiceDate, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        }
                        catch (FormatException e)
                        {
                            throw new Exception("Failed to parse " + invoiceDate + " as date", e);
                        }
                        invoice = new Voucher
                        {
                            Debtor = new Debtor
                            {
                                Number = line[0],
                                Name = line[3],
                                Address = new Address
                                {
                                    Address1 = line[4],
                                    City = line[5],
                                    ZipCode = line[6]
                                }
                            },
                            Date = date,
                            DateDue = date.AddDays(PaymentDays),
                            Text = "Reg. No. " + line[12],
                            NumberFormatted = invoiceNumber
                        };
                        invoices[invoiceNumber] = invoice;
                    }

                    // decimal.Parse here uses the current thread culture, so the decimal separator
                    // expected in columns 10 and 11 depends on it.
                    var lineItem = new InvoiceLine
                    {
                        NetAmount = decimal.Parse(line[11]),
                        Quantity = decimal.Parse(line[10]),
                        Text = line[9],
                        ProductNumber = line[8],
                        UnitCode = line[7]
                    };

                    invoice.Lines = invoice.Lines.AddArray(lineItem);
                }
            }

            foreach (var invoice in invoices.Values)
            {
                if (invoice.Lines == null)
                    throw new Exception("Invoice " + invoice.NumberFormatted + " has no lines");

                // With VatRate 0.25, lines of net 100 and 60 give NetAmount 160, VatAmount 40 and
                // Amount 200. A line without a net amount counts as zero.
                var totalNetAmount = invoice.Lines.Sum(l => l.NetAmount ?? 0m);
                invoice.NetAmount = totalNetAmount;
                var totalVatAmount = totalNetAmount * VatRate;
                invoice.VatAmount = totalVatAmount;
                invoice.Amount = totalNetAmount + totalVatAmount;

                yield return invoice;
            }
        }
    }
}
