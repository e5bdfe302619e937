/*
 * Parses a semicolon-separated invoice export in which an H1 row starts an invoice record and the
 * L1 rows after it become that record's lines. Read decodes the whole stream with the configured
 * encoding, splits it on newlines, and groups rows purely by their order. An L1 row before any H1
 * row, or any other row type, throws. The parameterless constructor uses code page 1252, and the
 * other constructor is the one marked for Unity injection.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class VismaInvoiciaFileReader : IInvoiceFileReader
    {
        public VismaInvoiciaFileReader()
            : this(Encoding.GetEncoding(1252))
        {
        }

        private readonly Encoding _encoding;

        /// <summary>
        /// ReadDate and ReadDecimal parse with nb-NO rules, so for example a comma is the decimal
        /// separator.
        /// </summary>
        private static readonly CultureInfo Norwegian = CultureInfo.GetCultureInfo("nb-NO");

        [Unity.InjectionConstructor]
        public VismaInvoiciaFileReader(Encoding encoding)
        {
            _encoding = encoding;
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            string content;
            using (var reader = new StreamReader(stream, _encoding))
            {
                content = reader.ReadToEnd();
            }
            // Only '\n' is split on, so a '\r' stays at the end of each line. Each Line keeps its
            // zero-based index in the file.
            var lines = content.Split('\n').Select((l, i) => new Line(i, l));
            var invoices = new List<VismaInvoiciaVoucherRecord>();
            VismaInvoiciaVoucherRecord currentInvoice = null;
            foreach (var line in lines)
            {
                // Blank lines are skipped but still counted, so line numbers keep matching
                // positions in the file.
                if (line.Text.IsNullOrWhiteSpace()) continue;

                var columns = line.Text.SplitCsv(";");

                var lineType = columns[0];

                switch (lineType)
                {
                    // Each H1 row replaces the current invoice, so later L1 rows attach to the
                    // newest record.
                    case "H1":
                        currentInvoice = new VismaInvoiciaVoucherRecord(line.Number, line.Text);
                        invoices.Add(currentInvoice);
                        break;
                    case "L1":
                        if (currentInvoice == null)
                        {
                            throw new InvalidOperationException("Invoice not set when reading invoice line");
                        }
                        currentInvoice.AddLine(new VismaInvoiciaInvoiceLine(line.Number, line.Text));
                        break;
                    default:
                        throw new InvalidOperationException($"Line type {lineType} unknown");
                }
            }
            // The list is fully built before returning, so all parse errors surface here rather
            // than during enumeration.
            return invoices.Cast<IVoucher>();
        }

        public DateTime? ReadDate(string str)
        {
            // Null or empty input gives null. A whitespace-only string is not caught here and goes
            // on to the parse.
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            var trimmed = str.TrimAndReplaceWhiteSpace();
            return DateTime.Parse(trimmed, Norwegian);
        }

        public decimal? ReadDecimal(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            var trimmed = str.TrimAndReplaceWhiteSpace();
            return decimal.Parse(trimmed, Norwegian);
        }
    }
}
