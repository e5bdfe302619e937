/*
 * Writes each non-cash voucher as one semicolon-separated open-entry line, encoded as
 * Windows-1252, through a ColumnWriter. Each voucher is checked before any of its columns are
 * written. Its number may be at most 15 characters, and its currency must be NOK. A failing
 * voucher throws, so lines already written for earlier vouchers stay in the stream.
 */
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class MulticaseOpenEntriesFileWriter : IVoucherFileWriter
    {
        public void Write(System.IO.Stream stream, System.Collections.Generic.IEnumerable<IVoucher> vouchers)
        {
            using var streamWriter = new System.IO.StreamWriter(stream, System.Text.Encoding.GetEncoding(1252));
            var w = new ColumnWriter(streamWriter, ';');
            // A null CashInvoice counts as false, so vouchers with an unknown cash flag are
            // exported.
            foreach (var v in vouchers.Where(i => !i.CashInvoice.GetValueOrDefault()))
            {
                if (v.NumberFormatted.Length > 15)
                {
                    throw new System.NotSupportedException($"Max length for invoice number is 15, was {v.NumberFormatted.Length} for invoice {v.NumberFormatted}");
                }
                // A null currency is treated as NOK, and the upper-casing lets "nok" pass as well.
                if (v.Currency.GetValueOrDefault("NOK").ToUpper() != $"NOK")
                {
                    throw new System.NotSupportedException($"Only NOK is supported for now. For supporting other currencies, we need information about the ledger currency");
                }
                w.WriteColumn(v.Amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                w.WriteColumn(v.NumberFormatted);
                w.WriteColumn(v.NumberFormatted);
                w.WriteColumn(v.DateDue.HasValue ? v.DateDue.Value.ToString("yyyyMMdd") : null); // Due date
                w.WriteColumn(v.Date.ToString("yyyyMMdd"));
                w.WriteColumn(); // Invoice date
                w.WriteColumn(v.Amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                // The number of days from voucher date to due date is rounded up. A missing due
                // date gives 0 days. For example, a date at midnight and a due date 14.5 days
                // later writes "15".
                w.WriteColumn(System.Math.Ceiling(((v.DateDue.GetValueOrDefault(v.Date) - v.Date).TotalDays)).ToString("0"));
                w.WriteColumn(v.Debtor!.Number);
                w.WriteColumn(v.Debtor!.Number.ToInt32());
                w.WriteColumn(v.Currency);
                w.WriteColumn(); // Debit account
                w.WriteColumn(v.Debtor!.Name.MaxLength(15)); // Ref
                w.WriteColumn(0); // Int 1
                w.WriteColumn(null); // Remarks (30 chars)
                w.WriteColumn(v.Amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                w.WriteColumn(v.Amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)); // Sum
                w.WriteColumn(0); // Int 2
                w.WriteLine();
            }
        }
    }
}
