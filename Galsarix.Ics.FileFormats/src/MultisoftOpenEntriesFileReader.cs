/*
 * Parses a fixed-width open-items report, decoded as code page 850, into one voucher per invoice
 * row, with the rows grouped under debtors. Lines are split on CRLF, and blank lines and
 * "Listesum:" and "Sum..:" lines are dropped. Reading starts at index 9 of what remains. A line
 * whose first 8 characters are not blank starts a debtor, and that line and the following lines
 * with a blank first 8 characters are read as invoice rows by fixed column positions.
 * SkipPageBreak runs before and after each row to jump over repeated page headers. The _i field
 * holds the current position and also prefixes the debug messages.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class MultisoftOpenEntriesFileReader : IInvoiceFileReader
    {
        [AllowNull]
        public System.Action<string> DebugFunc { get; set; }

        private void Debug(string message)
        {
            DebugFunc?.Invoke(_i + " " + message);
        }

        /// <summary>
        /// The current index into the filtered lines. It is instance state that Read changes as it
        /// goes.
        /// </summary>
        private int _i;

        public System.Collections.Generic.IEnumerable<IVoucher> Read(System.IO.Stream stream)
        {
            var o = new System.Collections.Generic.List<IVoucher>();
            using (var reader = new System.IO.StreamReader(stream, System.Text.Encoding.GetEncoding(850)))
            {
                // Line numbers are assigned before filtering, so error messages refer to positions
                // in the original file.
                var lines = reader.ReadToEnd().Split("\r\n").Select((l, index) => new Line(index + 1, l.Trim('\n'))).Where(l => !string.IsNullOrWhiteSpace(l.Text) && !l.Text.Trim().StartsWith("Listesum:") && !l.Text.Trim().StartsWith("Sum..:")).ToArray();

                _i = 9;
                Line? line = null;
                try
                {
                    while (_i < lines.Length)
                    {
                        line = lines[_i];
                        _i = SkipPageBreak(_i, lines, ref line);

                        if (line != null && _i < lines.Length)
                        {
                            Debug("New debtor");
                            var start = _i;
                            var debtor = new Debtor
                            {
                                Number = line.Sub(0, 8).Trim(),
                                Name = line.Sub(8, 25).Trim()
                            };
                            // A debtor line with an empty number field stops the whole read with
                            // an exception.
                            if (string.IsNullOrEmpty(debtor.Number))
                            {
                                throw new System.Exception("Debtor number is not specified");
                            }
                            Debug("Debtor " + debtor.Number + " " + debtor.Name);
                            // PadRight keeps Substring from throwing on lines shorter than 8
                            // characters. The first line of a debtor is read even though its first
                            // 8 characters are not blank.
                            while (line != null && _i < lines.Length && (_i == start || string.IsNullOrWhiteSpace(line.Text.PadRight(8).Substring(0, 8))))
                            {
                                _i = SkipPageBreak(_i, lines, ref line);
                                if (line != null && _i < lines.Length)
                                {
                                    // An empty invoice number field means no voucher, but the
                                    // index still advances past the line.
                                    var invoiceNumber = line.Sub(33, 6).Trim();
                                    if (!string.IsNullOrEmpty(invoiceNumber))
                                    {
                                        Debug("Reading voucher");
                                        var voucher = new Voucher()
                                        {
                                            Debtor = debtor,
                                            NumberFormatted = invoiceNumber, // Invoice number
                                            Date = line.Sub(41, 6).ParseDateExact("ddMMyy", System.Globalization.CultureInfo.InvariantCulture), // Invoice date
                                            Text = line.Sub(48, 18).Trim(), // Specification 1/Buyer's order number
                                            InvoiceNumber = line.Sub(66, 7).Trim(),
                                            DateDue = line.Sub(73, 6).ParseDateExactNullable("ddMMyy", System.Globalization.CultureInfo.InvariantCulture),
                                            Amount = line.Sub(103, 13).ToDecimal()
                                        };

                                        // The remainder field is read only when the line is at
                                        // least 133 characters long.
                                        if (line.Length >= 133)
                                        {
                                            voucher.Remainder = line.Sub(123, 8).ToDecimal();
                                        }

                                        o.Add(voucher);
                                    }
                                    else
                                    {
                                        Debug("Voucher number is empty");
                                    }

                                    _i++;
                                    line = _i < lines.Length ? lines[_i] : null;
                                }
                                else
                                {
                                    // This branch runs only after SkipPageBreak has reached the
                                    // end of the lines. Then _i equals lines.Length, so both loops
                                    // end.
                                    Debug("Skipping voucher");
                                }

                                _i = SkipPageBreak(_i, lines, ref line);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("Failed to read line " + line?.Number + ". Length is " + line?.Length + System.Environment.NewLine + line, e);
                }
            }
            return o.ToArray();
        }

        /// <summary>
        /// When line i+1 starts with the report title, the position moves to i+9 and line is set to
        /// that line, so line i itself is passed over too. For example, with the title at 21 and i
        /// = 20, reading resumes at 29. If i+9 is past the end, line becomes null and the count is
        /// returned, which ends reading.
        /// </summary>
        private int SkipPageBreak(int i, System.Collections.Generic.IList<Line> lines, ref Line? line)
        {
            if (i + 1 < lines.Count && lines[i + 1].Text.StartsWith("ÅPEN POSTLISTE KUNDER"))
            {
                if (i + 9 < lines.Count)
                {
                    Debug("Skipping page header");
                    line = lines[i = i + 9];
                }
                else
                {
                    Debug("Skipping page header - end of file");
                    line = null;
                    return lines.Count;
                }
            }
            return i;
        }
    }
}
