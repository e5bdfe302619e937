/*
 * Writes payment vouchers as tab-separated lines, one line per voucher with a fixed sequence of
 * eight columns. Column values are formatted by WriteColumn, which this class inherits. Any
 * voucher that is not a payment stops the write with an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class NorvanoPaymentFileWriter : NorvanoFileWriter
    {
        public string NorvanoId { get; private set; }

        /// <summary>
        /// The identifier is required because it becomes the first column of every line.
        /// </summary>
        public NorvanoPaymentFileWriter(string norvanoId)
        {
            if (string.IsNullOrEmpty(norvanoId)) { throw new ArgumentNullException("norvanoId"); }
            NorvanoId = norvanoId;
        }

        public override void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // Output is UTF-8, and disposing the writer closes the stream. Lines written before a
            // non-payment voucher throws are still flushed on dispose.
            using (var streamWriter = new StreamWriter(stream, Encoding.UTF8))
            {
                var writer = new ColumnWriter(streamWriter, '\t');
                foreach (var voucher in vouchers)
                {
                    if (voucher.VoucherType != VoucherType.Payment) { throw new NotSupportedException("Only payments are supported"); }
                    this.WriteColumn(writer, NorvanoId);
                    this.WriteColumn(writer, voucher.InvoiceNumber);
                    // The third column is left empty; the string cast picks the string overload.
                    this.WriteColumn(writer, (string)null);
                    this.WriteColumn(writer, voucher.Date);
                    // Prefers the name on the debtor's address and falls back to the debtor's own
                    // name when that gives null.
                    this.WriteColumn(writer, voucher.Debtor.TryGet(d => d.Address.TryGet(a => a.Name)) ?? voucher.Debtor.TryGet(d => d.Name));
                    this.WriteColumn(writer, voucher.Debtor.TryGet(d => d.Number));
                    // The amount is written with its sign flipped, so a payment of 500 appears as
                    // -500.
                    this.WriteColumn(writer, -voucher.Amount);
                    this.WriteColumn(writer, voucher.Currency);
                    writer.WriteLine();
                }
            }
        }
    }
}
