/*
 * Writes invoice lines as semicolon-separated rows in code page 1252, one row per line that has a
 * product number, repeating the voucher's debtor details on each row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class EcoOnlineInvoiceLinesWriter : IVoucherFileWriter
    {
        public string ClientNumber { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            using (var textWriter = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                var columnWriter = new ColumnWriter(textWriter, ';', "\"");
                foreach (var voucher in vouchers)
                {
                    // Lines with a null or empty product number produce no row, so a voucher
                    // without such lines writes nothing.
                    var invoices = voucher.Lines.Where(l => !l.ProductNumber.IsNullOrEmpty());
                    foreach (var invoice in invoices)
                    {
                        WriteInvoice(columnWriter, invoice, voucher);
                    }
                }
            }
        }

        protected void WriteInvoice(ColumnWriter writer, IInvoiceLine line, IVoucher voucher)
        {
            if (line == null) throw new ArgumentNullException(nameof(line));
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));

            WriteColumn(writer, line.ProductNumber);
            WriteColumn(writer, ClientNumber);
            WriteColumn(writer, voucher.Debtor?.Name);
            WriteColumn(writer, voucher.Debtor?.Email);
            // Both address lines are joined with a comma and a space into one column.
            WriteColumn(writer, voucher.Debtor?.Address?.Address1.Append(voucher.Debtor?.Address?.Address2, ", "));
            WriteColumn(writer, voucher.Debtor?.Address?.ZipCode);
            WriteColumn(writer, voucher.Debtor?.Address?.City);
            // The last two columns are the fixed value 1 and an empty string on every row, giving
            // nine columns in total.
            WriteColumn(writer, "1");
            WriteColumn(writer, string.Empty);
            writer.WriteLine();
        }

        protected static void WriteColumn(ColumnWriter writer, string value)
        {
            // Values are quoted only when they contain the separator, and null values are written
            // without a qualifier.
            writer.WriteColumn(new CsvColumn(value) { UseQualifier = value?.Contains(";") ?? false});
        }
    }
}
