/*
 * Writes invoice vouchers as semicolon-separated rows of invoice number, debtor number and
 * SentDate, using a fixed code page. Set SentDate before calling Write, because every row uses it.
 */
using System.IO;
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Collections.Immutable;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class JeevesCollectionCasesCsvWriter : IVoucherFileWriter
    {
        /// <summary>
        /// If this is never set, it stays DateTime.MinValue, and that value is written on every
        /// row.
        /// </summary>
        public DateTime SentDate { get; set; }

        public void Write(Stream stream, [NotNull] IEnumerable<IVoucher> vouchers)
        {
            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));

            using (var sw = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                var writer = new ColumnWriter(sw, ';', "\"");
                // Vouchers of other types are skipped, not rejected.
                foreach (var voucher in vouchers.Where(v => v.VoucherType.IsInvoiceOrUnspecified()))
                {
                    WriteColumn(writer, voucher.InvoiceNumber);
                    // A missing debtor or debtor number aborts the write, and rows already written
                    // are still flushed when the writer is disposed.
                    WriteColumn(writer, voucher.Debtor?.Number ?? throw new Exception("Debtor number must be specified"));
                    WriteColumn(writer, SentDate.ToShortDateString(CultureInfo.InvariantCulture)); 

                    writer.WriteLine();

                }
            }
        }

        protected static void WriteColumn(ColumnWriter writer, string value)
        {
            writer.WriteColumn(value, false);
        }

    }


}
