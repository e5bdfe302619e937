/*
 * Writes vouchers as a fixed-width collection text file in code page 1252, with one block per
 * debtor. Vouchers for cash invoices, or marked NoMonitoring on themselves or their debtor, are
 * left out; the rest are sorted by Number and grouped by debtor number. Each block has header
 * records built from one chosen voucher, one 08 record per voucher plus an extra one when its
 * remainder differs from its amount, and a closing 99 record. PadTextSafe and PadNumberSafe fit
 * values into the fixed column widths.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats
{
    public class LindorffCollectionFileWriter
        : CollectionWriter
    {
        public override void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // Disposing the StreamWriter also closes the caller's stream once all blocks are
            // written.
            using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                // GroupBy keeps groups in the order of each debtor's first voucher and keeps the
                // Number order inside each group, so records come out sorted. Null flags count as
                // false.
                foreach (var groupedVouchers in vouchers.Where(i => !i.CashInvoice.GetValueOrDefault() && !i.NoMonitoring.GetValueOrDefault() && !i.Debtor.NoMonitoring.GetValueOrDefault())
                                                        .OrderBy(i => i.Number)
                                                        .GroupBy(i => i.Debtor.Number))
                {
                    // The header voucher is the group's first invoice with a Kid, else any
                    // invoice, else any voucher with a Kid, else the first voucher; the ordering
                    // is stable, so ties keep Number order.
                    var headerVoucher = groupedVouchers.OrderByDescending(i => i.VoucherType == VoucherType.Invoice).ThenByDescending(i => !string.IsNullOrEmpty(i.Kid)).First();
                    writer.WriteLine("01" + headerVoucher.Kid);
                    writer.Write("02");
                    // Spaces are removed from the organisation number before it is fitted into 10
                    // columns, followed by two blank columns and the unpadded debtor number.
                    writer.Write(PadTextSafe(headerVoucher.Debtor.OrganisationNumber?.Replace(" ", "").IfNoLongerThan(10), 10));
                    writer.Write(new string(' ', 2));
                    writer.Write(headerVoucher.Debtor.Number);
                    writer.WriteLine();
                    writer.Write("03");
                    writer.Write(PadTextSafe(headerVoucher.Debtor.Name, 72));
                    // A non-blank organisation number marks the debtor as a company with F in a
                    // one-column field; otherwise that column is a space.
                    var company = !string.IsNullOrWhiteSpace(headerVoucher.Debtor.OrganisationNumber);
                    writer.Write(PadTextSafe(company ? "F" : null, 1));
                    writer.WriteLine();
                    writer.Write("04");
                    // Non-blank address lines are joined with ", " and fitted to 30 columns,
                    // followed by 30 blank columns.
                    writer.Write(PadTextSafe(string.Join(", ", new[] { headerVoucher.Debtor.Address.Address1, headerVoucher.Debtor.Address.Address2 }.Where(a => !string.IsNullOrWhiteSpace(a))), 30));
                    writer.Write(PadTextSafe(null, 30));
                    writer.WriteLine();
                    writer.Write("07");
                    writer.Write(headerVoucher.Debtor.Address.ZipCode + " " + headerVoucher.Debtor.Address.City);
                    writer.WriteLine();

                    foreach (var v in groupedVouchers)
                    {
                        writer.Write("08");
                        writer.Write(v.Date.ToString("yyyyMMdd"));
                        // Without a due date, the voucher date fills both date fields.
                        writer.Write((v.DateDue ?? v.Date).ToString("yyyyMMdd"));
                        writer.Write("1200"); //bilagstype
                        // Sign and magnitude are written separately: -1234.5 becomes "-" followed
                        // by 000123450, and a positive amount gets a leading 0 in place of a sign.
                        writer.Write(v.Amount < 0 ? "-" : "0");
                        writer.Write(PadNumberSafe(FormatDecimal(Math.Abs(v.Amount)), 9, true));
                        // Payments get the Translations.Payment[0] prefix before the number, and
                        // the result is padded or cut to exactly 10 columns; the Kid follows
                        // unpadded.
                        writer.Write((v.VoucherType == VoucherType.Payment ? Library.Translation.Translations.Payment[0] + v.NumberFormatted : v.NumberFormatted).PadRight(10).MaxLength(10));
                        writer.Write(v.Kid);
                        writer.WriteLine();
                        if (v.Remainder != null)
                        {
                            // An extra 08 record carries the difference between remainder and
                            // amount, with the voucher date in both date fields and a B prefix on
                            // the number. A remainder of 400 against an amount of 1000 gives -600,
                            // written as "-" and 000060000.
                            var diffAmount = v.Remainder.Value - v.Amount;
                            if (diffAmount != 0)
                            {
                                writer.Write("08");
                                writer.Write(v.Date.ToString("yyyyMMdd"));
                                writer.Write(v.Date.ToString("yyyyMMdd"));
                                writer.Write("1200"); //bilagstype
                                writer.Write(diffAmount < 0 ? "-" : "0");
                                writer.Write(PadNumberSafe(FormatDecimal(Math.Abs(diffAmount)), 9, true));
                                writer.Write("B" + v.NumberFormatted);

                                writer.WriteLine();
                            }
                        }
                    }

                    // The 99 record ends the debtor's block.
                    writer.Write("99");
                    writer.WriteLine();
                }
            }
        }

        /// <summary>
        /// Converts to whole hundredths with banker's rounding on the decimal value, so 0.125
        /// becomes 12 and 0.135 becomes 14.
        /// </summary>
        private static string FormatDecimal(decimal number)
        {
            return Math.Round(number * 100, 0).ToString("0");
        }

        /// <summary>
        /// Pads an ANSCII value to the specified length.
        /// If the value is too long it's cropped from the right.
        /// </summary>
        public static string PadTextSafe(string value, int length)
        {
            if (value == null)
                value = string.Empty;

            // Tabs become spaces and outer whitespace is trimmed before measuring. For example "
            // Ab c " with a tab as the inner space, fitted to 6, gives "Ab c  ", and fitted to 2
            // gives "Ab".
            value = value.Replace('\t', ' ').Trim();

            if (value.Length > length)
                return value.Substring(0, length);

            return value.PadRight(length);
        }


        /// <summary>
        /// Pads a number to the specified length.
        /// If the value is too long it's cropped from the right.
        /// </summary>
        public static string PadNumberSafe(string value, int length, bool fillWith9InsteadOfCropping)
        {
            if (value == null)
                value = string.Empty;

            // An over-long value either keeps its rightmost characters, so "12345" at length 3
            // gives "345", or becomes all nines ("999") when fillWith9InsteadOfCropping is set.
            // Shorter values are zero-filled on the left, so "42" at length 5 gives "00042".
            if (value.Length > length)
            {
                if (!fillWith9InsteadOfCropping)
                    return value.Substring(value.Length - length);

                return new string('9', length);
            }

            return value.PadLeft(length, '0');
        }
    }
}
