using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Writes en export file for the IKAS system.
    /// </summary>
    [Obsolete("Use DalnetecVersion1BFileWriter")]
    public class IkasVersion1FileWriter : CollectionWriter
    {
        /// <summary>
        /// Each record is one fixed-width line; cash invoices and vouchers or debtors marked for no
        /// monitoring are skipped, and the rest go out ordered by voucher number.
        /// </summary>
        public override void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // Code page 1252 is the single-byte Windows Latin encoding, so each character takes
            // one byte and the fixed column widths hold in bytes too.
            using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
                foreach (IVoucher voucher in vouchers.Where(i => !i.CashInvoice.GetValueOrDefault() && !i.NoMonitoring.GetValueOrDefault() && !i.Debtor.NoMonitoring.GetValueOrDefault()).OrderBy(i => i.Number))
                {
                    IAddress address = voucher.Debtor.Address;

                    WriteDebtorNumber(voucher, writer);

                    // PadNumberSafe without fill-with-9 keeps the rightmost digits, so a voucher
                    // number of 1234567 is written as 234567.
                    writer.Write(PadNumberSafe(voucher.Number.ToString("000000"), 6, false));
                    writer.Write(PadTextSafe(voucher.DebtorReference.ToSingleLine(), 15));
                    // The address name wins over the debtor name when both are present.
                    writer.Write(PadTextSafe((voucher.Debtor.Address.Name ?? voucher.Debtor.Name).ToSingleLine(), 30));
                    writer.Write(PadTextSafe(address.Address1.ToSingleLine(), 30));
                    writer.Write(PadTextSafe(address.Address2.ToSingleLine(), 30));
                    writer.Write(PadTextSafe(address.ZipCode.ToSingleLine(), 4));
                    writer.Write(PadTextSafe(address.City.ToSingleLine(), 30));
                    // Eleven blank characters keep the column layout even though no fax value is
                    // written.
                    writer.Write("".PadRight(11)); // Fax
                    writer.Write(PadTextSafe(((voucher.Debtor.PrivatePhone ?? string.Empty).Replace(" ", "")).ToSingleLine(), 10)); // Phone
                    writer.Write(PadTextSafe(((voucher.Debtor.Phone ?? string.Empty).Replace(" ", "")).ToSingleLine(), 10)); // SkonvPhone
                    writer.Write(voucher.Date.ToString("ddMMyy"));
                    writer.Write((voucher.DateDue ?? voucher.Date).ToString("ddMMyy"));
                    writer.Write("0925"); // Account.
                    var amount = voucher.Remainder ?? voucher.Amount;
                    // A negative amount spends one of the ten characters on the sign, so only nine
                    // remain for the digits, e.g. -12.34 becomes "-000001234".
                    if (amount < 0)
                        writer.Write("-" + PadNumberSafe(FormatDecimal(Math.Abs(amount)), 9, true));
                    else
                        writer.Write(PadNumberSafe(FormatDecimal(amount), 10, true));
                    writer.Write(PadTextSafe(voucher.Text.ToSingleLine(), 30));
                    writer.Write("".PadRight(6));
                    writer.Write(PadTextSafe(voucher.SalesPerson.ToSingleLine(), 3));
                    writer.Write("".PadRight(30));// Voucher.Order
                    writer.Write(PadTextSafe(voucher.Kid.ToSingleLine(), 25));

                    writer.WriteLine();
                }
        }

        /// <summary>
        /// Virtual so a derived writer can change how the debtor number column is formed; the
        /// column must stay six characters wide.
        /// </summary>
        protected virtual void WriteDebtorNumber(IVoucher voucher, StreamWriter writer)
        {
            writer.Write(PadNumberSafe(voucher.Debtor.Number, 6, false));
        }

        /// <summary>
        /// The amount is written in hundredths with no separator, e.g. 12.345 becomes 1234 under
        /// the default midpoint rounding of Math.Round.
        /// </summary>
        private static string FormatDecimal(decimal number)
        {
            return Math.Round(number * 100, 0).ToString("0");
        }

        /// <summary>
        /// Pads text with spaces to the desired length. The length can not exceed maximum. If the desired length is exceeded, the text will be cropped to the desired length. This method never throws exceptions.
        /// </summary>
        public static string PadTextSafe(string value, int length)
        {
            if (value == null) value = string.Empty;
            // Tabs become spaces and surrounding whitespace is removed before the length is
            // checked, so the trimmed text is what gets cropped or padded.
            value = value.Replace('\t', ' ').Trim();
            if (value.Length > length) return value.Substring(0, length);
            return value.PadRight(length);
        }

        /// <summary>
        /// Pads a number with zeroes to the desired length. The length can not exceed maximum. If the desired length is exceeded, the text will be cropped to the desired length. This method never throws exceptions.
        /// </summary>
        public static string PadNumberSafe(string value, int length, bool fillWith9InsteadOfCropping)
        {
            if (value == null) value = string.Empty;
            if (value.Length > length)
            {
                // Cropping keeps the rightmost characters, which are the least significant digits
                // of a number.
                if (!fillWith9InsteadOfCropping) return value.Substring(value.Length - length);
                return new string('9', length);
            }
            return value.PadLeft(length, '0');
        }
    }
}
