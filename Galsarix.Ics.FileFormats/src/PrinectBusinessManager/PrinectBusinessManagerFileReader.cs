/*
 * Reads a comma-separated export into vouchers. The whole stream is decoded, split into lines, and
 * the header line is dropped. Each remaining line becomes a PrinectBusinessManagerRecord, and
 * records are grouped by voucher number so that each group yields one voucher whose totals are
 * summed from its lines. Because Read is an iterator, the stream is only read when the result is
 * first enumerated, and it is disposed together with the StreamReader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Unity;

namespace Galsarix.Ics.FileFormats.PrinectBusinessManager
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class PrinectBusinessManagerFileReader : IInvoiceFileReader
    {
        private readonly Encoding _encoding;

        /// <summary>
        /// The parameterless form decodes the file as Windows code page 1252.
        /// </summary>
        public PrinectBusinessManagerFileReader() : this(Encoding.GetEncoding(1252))
        {
        }

        [InjectionConstructor]
        public PrinectBusinessManagerFileReader(Encoding encoding)
        {
            _encoding = encoding;
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            using (var reader = new StreamReader(stream, _encoding))
            {
                // The outer Trim stops a trailing newline from producing an empty last record, and
                // Skip(1) drops the header. The per-line Trim removes the '\r' left by CRLF
                // endings. The index i is zero-based from the first data line. An empty file trims
                // to "", splits into one empty string, and Skip(1) leaves no records.
                var records = reader.ReadToEnd()
                    .Trim()
                    .Split(new[] {'\n'})
                    .Skip(1)
                    .Select(l => l.Trim())
                    .Select((l, i) => new PrinectBusinessManagerRecord(i, l))
                    .ToReadOnlyCollection();
                
                var groupedByVoucherNumber = records.GroupBy(l => l.VoucherNumber);
                foreach (var group in groupedByVoucherNumber)
                {
                    // Header fields come from the first record in the group that has an order
                    // number, or from the group's first record when none has one.
                    var voucher = (group.FirstOrDefault(v => v.OrderNumber.IsNotNullOrEmpty()) ?? group.First())
                        .AsVoucherClone(true, true, true, true, true);

                    voucher.Lines = group.AsInvoiceLines();
                    // Missing net and VAT amounts count as zero. For example, net 100, VAT 25 and
                    // rounding 0.01 give Amount 125.01.
                    voucher.NetAmount = group.Sum(l => l.OrderLineNetAmount.GetValueOrDefault(0m));
                    voucher.VatAmount = group.Sum(l => l.OrderLineVatAmount.GetValueOrDefault(0m));
                    voucher.Rounding = group.Sum(l => l.OrderLineRounding);
                    voucher.Amount = voucher.NetAmount.GetValueOrDefault(0m) + voucher.VatAmount.GetValueOrDefault(0m) + voucher.Rounding.GetValueOrDefault(0m);

                    yield return voucher;
                }
            }
        }
    }
}
