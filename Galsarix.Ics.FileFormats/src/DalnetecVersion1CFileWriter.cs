/*
 * Produces the same fixed-width Windows-1252 voucher lines as the 1B layout, then appends a
 * 12-digit zero-padded voucher number and a 6-character customer group. Cash invoices and vouchers
 * that are unmonitored, on themselves or their debtor, are dropped, and the rest are written in
 * number order. PadTextSafe and PadNumberSafe fix the width of every field.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class DalnetecVersion1CFileWriter : CollectionWriter
    {
        public override void Write(Stream stream, System.Collections.Generic.IEnumerable<IVoucher> vouchers)
        {
            using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                // Each flag that is null is treated as false.
                foreach (var c in vouchers
                    .Where(i => !i.CashInvoice.GetValueOrDefault() && !i.NoMonitoring.GetValueOrDefault() && !i.Debtor.NoMonitoring.GetValueOrDefault())
                    .OrderBy(i => i.Number))
                {
                    var addr = c.Debtor.Address;
                    // This is the first field, six columns wide. An override of WriteDebtorNumber
                    // changes only this field, and it must still write exactly six characters or
                    // every later column shifts.
                    WriteDebtorNumber(c, writer); 
                    writer.Write(PadNumberSafe(c.Number.ToString("000000"), 6, false));
                    writer.Write(PadTextSafe(c.DebtorReference.ToSingleLine(), 15));
                    // The address name wins; the debtor's own name is used only when the address
                    // name is null.
                    writer.Write(PadTextSafe((c.Debtor.Address.Name ?? c.Debtor.Name).ToSingleLine(), 30));
                    writer.Write(PadTextSafe(addr.Address1.ToSingleLine(), 30));
                    writer.Write(PadTextSafe(addr.Address2.ToSingleLine(), 30));
                    writer.Write(PadTextSafe(addr.ZipCode.ToSingleLine(), 4));
                    writer.Write(PadTextSafe(addr.City.ToSingleLine(), 30));
                    writer.Write("".PadRight(11));
                    writer.Write(PadTextSafe((c.Debtor.PrivatePhone ?? string.Empty).Replace(" ", "").ToSingleLine(), 10));
                    writer.Write(PadTextSafe((c.Debtor.Phone ?? string.Empty).Replace(" ", "").ToSingleLine(), 10));
                    writer.Write(c.Date.ToString("ddMMyy"));
                    writer.Write(c.DateDue.GetValueOrDefault(c.Date).ToString("ddMMyy"));
                    writer.Write("0925");
                    // With no remainder the voucher amount is used. A negative value is written as
                    // a minus sign plus nine digits, so the field stays ten wide.
                    var remainder = c.Remainder.GetValueOrDefault(c.Amount);
                    if (remainder < decimal.Zero)
                    {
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
                    // A format string of twelve zeros pads the number, so 42 becomes
                    // "000000000042". PadNumberSafe then keeps at most the rightmost twelve
                    // characters.
                    writer.Write(PadNumberSafe(c.Number.ToString("".PadLeft(12, '0')), 12, false));
                    // A null group is written as six spaces.
                    writer.Write(PadTextSafe(c.Debtor.CustomerGroup, 6));
                    writer.WriteLine();
                }
            }
        }

        protected virtual void WriteDebtorNumber(IVoucher voucher, StreamWriter writer)
        {
            writer.Write(PadNumberSafe(voucher.Debtor.Number, 6, false));
        }

        private static string FormatDecimal(decimal number)
        {
            // Amounts become whole hundredths. For example, 0.125 gives 12.5, which Math.Round
            // takes to 12 because halves go to the even neighbor.
            return Math.Round(number * 100, 0).ToString("0");
        }

        public static string PadTextSafe(string value, int length)
        {
            if (value == null) value = string.Empty;
            value = value.Replace('\t', ' ').Trim();
            return value.Length > length ? value.Substring(0, length) : value.PadRight(length);
        }

        public static string PadNumberSafe(string value, int length, bool fillWith9InsteadOfCropping)
        {
            if (value == null) value = string.Empty;
            // Unlike PadTextSafe, which cuts text on the right, an over-long number is cropped
            // from the left, or replaced by all nines when the last argument is true.
            return value.Length > length ? (fillWith9InsteadOfCropping ? new string('9', length) : value.Substring(value.Length - length)) : value.PadLeft(length, '0');
        }
    }
}
