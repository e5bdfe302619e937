/*
 * Parses a semicolon-separated invoice export into vouchers and reconciles each voucher's header
 * totals against its lines. The whole stream is decoded as Windows-1252 and split into
 * CRLF-separated lines. Each line is routed by its first character: a "0" record starts a new
 * voucher, while "1", "8" and "9" records become invoice lines on the current voucher. After
 * parsing, each voucher with a non-zero net amount has its header amount compared with the sum of
 * its line amounts. The difference becomes either an extra correction line or a rounding amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Galsarix.Ics.Library;
using Galsarix.Ics.FileFormats.Ixrinix;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Reader registered for the comma-separated file format type; the actual field separator it
    /// hands to each line is ';'.
    /// </summary>
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class IxrinixCsvFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Builds every voucher in memory before returning, so any failing line aborts the whole
        /// read and no partial result is returned.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // Quantity given to the correction line that reconciliation may append.
            decimal vatF = 1;

            string content;

            // Disposing the reader also closes the caller's stream, so the stream cannot be reused
            // after Read. On .NET Core and later, code page 1252 resolves only once a code-pages
            // encoding provider has been registered.
            using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                content = reader.ReadToEnd();
            }

            List<Voucher> vouchers = new List<Voucher>();
            Voucher voucher = null;

            // Only CRLF separates records, so a file using bare LF line endings arrives as a
            // single line. A trailing CRLF yields a final empty entry, which the blank-line branch
            // skips.
            var lines = content.Split(new[] {"\r\n"}, StringSplitOptions.None).Select((line, index) =>
                    new CsvLine(index + 1, line, ";", ';', "\"")); // Always index + 1

            foreach (var line in lines)
            {
                var text = line.GetText();
                try
                {
                    if (text.StartsWith("0")) // header
                    {
                        // Starting a new header flushes the previous voucher; the last voucher is
                        // flushed after the loop.
                        if (voucher != null) vouchers.Add(voucher);
                        var record = new IxrinixInvoiceRecord(line.LineNumber, text);
                        voucher = new Voucher
                        {
                            NumberFormatted = record.InvoiceNumber,
                            Date = record.Date,
                            DateDue = record.DateDue,
                            Debtor = new Debtor
                            {
                                Number = record.DebtorNumber,
                                Name = record.DebtorName,
                                Address = new Address
                                {
                                    Address1 = record.Address1,
                                    Address2 = record.Address2,
                                    ZipCode = record.ZipCode,
                                    City = record.City
                                }
                            },
                            DebtorReference = record.DebtorReference,
                            Amount = record.Amount,
                            VatAmount = record.VatAmount,
                            NetAmount = record.NetAmount,
                            Text = record.Text,
                            Lines = new InvoiceLine[0],
                        };
                    }
                    else if (text.StartsWith("1") || 
                        text.StartsWith("8") ||
                        text.StartsWith("9")) // Invoice line
                    {
                        // An invoice line before any header has no voucher to join; the catch
                        // below adds the line number to this error.
                        if (voucher == null) throw new Exception("Unexpected invoice line when there is no current voucher");

                        var record = new IxrinixInvoiceLineRecord(line.LineNumber, text);

                        // The checks run in order, so a zero net amount yields rate 0 even for an
                        // unknown tax code. Example: code "3" with net 100 gives VAT 25 and amount
                        // 125. Code "0" with net 40 gives rate 1, so the line carries VAT 40, net
                        // 0 and amount 40.
                        var vatRate = record.Text.EqualText("Egenandel") || record.TaxCode == "4" || record.TaxCode == "5" || record.NetAmount.GetValueOrDefault() == 0 ? 0 :
                                      record.TaxCode == "3" ? 0.25m :
                                      record.TaxCode == "0" ? 1 :
                                      throw new Exception("Unknown tax code " + record.TaxCode);

                        var vatAmount = record.NetAmount.GetValueOrDefault() * vatRate;
                        // At rate 1 the whole line value is booked as VAT, so net amount and unit
                        // price are zeroed.
                        var netAmount = vatRate == 1m ? 0 : record.NetAmount.GetValueOrDefault();
                        var netUnitPrice = vatRate == 1m ? 0m : record.NetUnitPrice;

                        // Lines is replaced by the returned array rather than modified in place.
                        voucher.Lines = voucher.Lines.AddArray(new InvoiceLine
                        {
                            ProductNumber = record.ProductNumber,
                            Text = record.Text,
                            UnitCode = record.UnitCode,
                            Quantity = record.Quantity,
                            NetUnitPrice = netUnitPrice,
                            NetAmount = netAmount,
                            VatAmount = vatAmount,
                            Amount = vatAmount + netAmount,
                            SalesAccount = record.SalesAccount
                        });
                    }
                    else if (!text.IsNullOrWhiteSpace())
                        throw new Exception("Unknown record type " + text);
                }
                catch (Exception e)
                {
                    // Every failure, including the reader's own record-type errors, is rewrapped
                    // with the 1-based line number and raw text; the original exception becomes
                    // the inner exception.
                    throw new Exception("Failed to read line number " + line.LineNumber + Environment.NewLine + text, e);
                }
            }
            if (voucher != null) vouchers.Add(voucher);

            foreach (var v in vouchers)
            {
                // Vouchers whose net amount is null or zero are skipped entirely and get neither a
                // correction line nor rounding.
                if (v.NetAmount.GetValueOrDefault() != 0)
                {
                    var summedInvoiceLinesAmount = v.Lines.Sum(l => l.Amount.GetValueOrDefault());
                    var summedInvoiceLinesVatAmount = v.Lines.Sum(l => l.VatAmount.GetValueOrDefault());
                    var summedInvoiceLinesNetAmount = v.Lines.Sum(l => l.NetAmount.GetValueOrDefault());

                    // Example: a header amount of 1300 against lines summing to 1250 gives diff
                    // 50, which produces a correction line. A header of 1250.40 against 1250.00
                    // gives 0.40, which is stored as rounding.
                    var diff = v.Amount - summedInvoiceLinesAmount;
                    var vatDiff = v.VatAmount - summedInvoiceLinesVatAmount;
                    var netDiff = v.NetAmount - summedInvoiceLinesNetAmount;

                    // The bound is inclusive, so a difference of exactly 1 or -1 becomes a
                    // correction line. The correction line carries the VAT and net differences
                    // alongside the amount.
                    if (Math.Abs(diff) >= 1)
                    {
                        v.Lines = v.Lines.AddArray(new InvoiceLine
                        {
                            Amount = diff,
                            VatAmount = vatDiff,
                            NetAmount = netDiff,
                            Text = Translations.Correction,
                            InvoiceLineType = InvoiceLineType.Correction,
                            Quantity = vatF
                        });
                    }
                    else
                    {
                        v.Rounding = diff;
                    }
                }
            }

            return vouchers;
        }
    }
}
