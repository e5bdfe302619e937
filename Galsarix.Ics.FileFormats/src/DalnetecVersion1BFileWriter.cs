/*
 * Writes vouchers to a stream as fixed-width Windows-1252 text, one line per voucher. Cash
 * invoices and unmonitored vouchers or debtors are skipped, and the rest are sorted by number.
 * Every field goes through PadTextSafe or PadNumberSafe, so each column starts at a fixed offset.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [Obsolete("Use DalnetecVersion1CFileWriter")]
    public class DalnetecVersion1BFileWriter : CollectionWriter
    {
        public override void Write(Stream stream, System.Collections.Generic.IEnumerable<IVoucher> vouchers)
        {
            // Disposing the StreamWriter at the end also closes the caller's stream.
            using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                // Null flags count as false, so a voucher is kept unless one of the three is
                // explicitly true.
                foreach (var c in vouchers
                    .Where(i => !i.CashInvoice.GetValueOrDefault() && !i.NoMonitoring.GetValueOrDefault() && !i.Debtor.NoMonitoring.GetValueOrDefault())
                    .OrderBy(i => i.Number))
                {
                    var addr = c.Debtor.Address;
                    WriteDebtorNumber(c, writer);
                    writer.Write(PadNumberSafe(c.Number.ToString("000000"), 6, false));
                    writer.Write(PadTextSafe(c.DebtorReference.ToSingleLine(), 15));
                    writer.Write(PadTextSafe((c.Debtor.Address.Name ?? c.Debtor.Name).ToSingleLine(), 30));
                    writer.Write(PadTextSafe(addr.Address1.ToSingleLine(),30));
                    writer.Write(PadTextSafe(addr.Address2.ToSingleLine(), 30));
                    writer.Write(PadTextSafe(addr.ZipCode.ToSingleLine(), 4));
                    writer.Write(PadTextSafe(addr.City.ToSingleLine(), 30));
                    writer.Write("".PadRight(11));
                    // Spaces are stripped before padding, so "12 34 56 78" is written as
                    // "12345678" plus two trailing spaces.
                    writer.Write(PadTextSafe((c.Debtor.PrivatePhone ?? string.Empty).Replace(" ", "").ToSingleLine(), 10)); 
                    writer.Write(PadTextSafe((c.Debtor.Phone ?? string.Empty).Replace(" ", "").ToSingleLine(), 10));
                    writer.Write(c.Date.ToString("ddMMyy"));
                    // A missing due date falls back to the voucher date.
                    writer.Write(c.DateDue.GetValueOrDefault(c.Date).ToString("ddMMyy"));
                    writer.Write("0925");
                    var remainder = c.Remainder.GetValueOrDefault(c.Amount);
                    if (remainder < decimal.Zero)
                    {
                        // The minus sign takes one of the ten columns. For example, -5.00 becomes
                        // "500", then "000000500", giving "-000000500". A value too long for nine
                        // digits is written as nine nines.
                        writer.Write("-" + PadNumberSafe(FormatDecimal(Math.Abs(remainder)), 9, true));
                    }
                    else
                    {
                        writer.Write(PadNumberSafe(FormatDecimal(remainder), 10, true));
                    }

                    writer.Write(PadTextSafe(c.Text.ToSingleLine(), 30));
                    writer.Write("".PadRight(6));
                    writer.Write(PadTextSafe(c.SalesPerson.ToSingleLine(), 3));
                    writer.Write("".PadRight(30));
                    writer.Write(PadTextSafe(c.Kid.ToSingleLine(), 25));
                    writer.Write("  ");
                    writer.Write(PadTextSafe(c.SalesPerson.ToSingleLine(), 27));
                    writer.Write(PadTextSafe(c.DepartmentCode.ToSingleLine(), 26));
                    writer.WriteLine();
                }
            }
        }

        protected virtual void WriteDebtorNumber(IVoucher voucher, StreamWriter writer)
        {
            writer.Write(PadNumberSafe(voucher.Debtor.Number, 6, false));
        }

        /// <summary>
        /// Math.Round rounds halves to even here: 12.345 gives 1234.5, which becomes "1234".
        /// </summary>
        private static string FormatDecimal(decimal number)
        {
            return Math.Round(number * 100, 0).ToString("0");
        }

        public static string PadTextSafe(string value, int length)
        {
            if (value == null) value = string.Empty;
            value = value.Replace('\t', ' ').Trim();
            // Tabs become spaces and the ends are trimmed. Longer text is cut on the right and
            // shorter text is space-padded, so " ab" at width 4 gives "ab  ".
            return value.Length > length ? value.Substring(0, length) : value.PadRight(length);
        }

        public static string PadNumberSafe(string value, int length, bool fillWith9InsteadOfCropping)
        {
            if (value == null) value = string.Empty;
            // Short values are zero-filled on the left. Values that are too long keep their
            // rightmost characters ("1234567" at width 6 gives "234567"), or become all nines when
            // the flag is set.
            return value.Length > length ? (fillWith9InsteadOfCropping ? new string('9', length) : value.Substring(value.Length - length)) : value.PadLeft(length, '0');
        }
    }
}
