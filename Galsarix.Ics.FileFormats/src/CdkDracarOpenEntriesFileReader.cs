/*
 * Parses a fixed-width open-entries text report into vouchers, each linked to a Debtor built from
 * the lines above it. Read splits the text into numbered lines and walks them with the cursor _i.
 * Each block is a name line, an optional address line and then voucher lines. SkipPageBreak jumps
 * over repeated page headers and is called around the cursor steps. All these methods share the
 * cursor and the line list, which Read resets on each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class CdkDracarOpenEntriesFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Index of the current entry in _lines; Read starts it at -1 so the first pre-increment
        /// reads entry 0.
        /// </summary>
        private int _i;
        private IList<Line> _lines;

        public Action<string> DebugFunc { get; set; }

        private void Debug(string message)
        {
            if (DebugFunc == null || _lines == null)
            {
                return;
            }

            // Messages are prefixed with the report's own line number, not with the index in the
            // filtered list.
            DebugFunc.Invoke(_lines[_i].Number + " " + message);
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var vouchers = new List<IVoucher>();

            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                var data = reader.ReadToEnd();
                // Numbers are assigned before blank and sum lines are filtered out, so each Line
                // keeps its position in the file.
                _lines = data.Split("\r\n").Select((l, index) => new Line(index + 1, l.Trim('\n'))).Where(l => !string.IsNullOrWhiteSpace(l.Text) && !l.Text.Trim().StartsWith("Listesum:") && !l.Text.Trim().StartsWith("Sum..:")).ToArray();
                _i = -1;

                Line line = null;

                try
                {
                    while (_i < _lines.Count - 1)
                    {
                        line = _lines[++_i];

                        SkipPageBreak(ref line);
                        // A name line is handled only if at least one more line follows it.
                        if (line != null && _i < _lines.Count - 1)
                        {
                            var debtor = new Debtor
                            {
                                Name = line.Sub(0, Math.Min(32, line.Length)).Trim()
                            };

                            // Names fill the first 32 characters; a longer line also carries
                            // Address1 from offset 32, at most 29 characters.
                            if (line.Length > 33)
                            {
                                debtor.Address.Address1 = line.Sub(32, Math.Min(line.Length - 32, 29)).Trim();
                            }

                            Debug("Debtor " + debtor.Name);

                            SkipPageBreak(ref line);
                            line = _lines[++_i];
                            SkipPageBreak(ref line);
                            var extBuffer = line.Text.PadRight(111);
                            // A second line whose first 8 characters are not a number is taken as
                            // the address line; otherwise it is already the first voucher line.
                            if (!extBuffer.Sub(0, 8).Trim().IsNumber())
                            {
                                debtor.Address.Address2 = extBuffer.Sub(0, 32).Trim();
                                debtor.Address.ZipCode = extBuffer.Sub(32, 11).Trim();
                                debtor.Address.City = extBuffer.Sub(43, 30).Trim();

                                Debug("Address " + debtor.Address.Address1);

                                SkipPageBreak(ref line);
                                line = _lines[++_i];
                                SkipPageBreak(ref line);
                            }
                            else
                            {
                                Debug("No address");
                            }

                            // Voucher lines continue while the line exists, is longer than 68
                            // characters and has text in its first 30 characters.
                            while (line != null
                            && _i < _lines.Count - 1
                            && line.Length > 68
                            && !string.IsNullOrWhiteSpace(line.Text.Sub(0, 30)))
                            {
                                SkipPageBreak(ref line);
                                if (line != null && _i < _lines.Count)
                                {
                                    var numberFormatted = line.Sub(13, 11).Trim();
                                    if (!string.IsNullOrEmpty(numberFormatted))
                                    {
                                        if (string.IsNullOrEmpty(debtor.Number))
                                        {
                                            // The debtor number appears only on the first voucher
                                            // line, in its first 13 characters.
                                            debtor.Number = line.Sub(0, 13);
                                            if (string.IsNullOrEmpty(debtor.Number))
                                            {
                                                throw new Exception("Debtor number is expected on first voucher row");
                                            }
                                        }

                                        // The sign is stored apart from the amount at offset 68:
                                        // an amount of 1234.50 with "-" at offset 81 becomes
                                        // -1234.50. Dates are read as ddMMyy, and the due date may
                                        // be missing.
                                        var sign = line.Sub(81, 1);

                                        var voucher = new Voucher
                                        {
                                            Debtor = debtor,
                                            NumberFormatted = numberFormatted,
                                            Date = line.Sub(32, 6).ParseDateExact("ddMMyy", CultureInfo.InvariantCulture),
                                            Text = line.Text.PadRight(104).Sub(85, 18).Trim(),
                                            DateDue = line.Sub(46, 6).ParseDateExactNullable("ddMMyy", CultureInfo.InvariantCulture),
                                            Remainder = line.Sub(68, 13).ToDecimal() * (sign == "-" ? -1 : 1),
                                        };

                                        Debug("Adding " + voucher);

                                        vouchers.Add(voucher);
                                    }
                                    else
                                    {
                                        Debug("Voucher number is empty");
                                    }

                                    line = _lines[++_i];
                                }
                                else
                                {
                                    Debug("Skipping voucher");
                                }

                                SkipPageBreak(ref line);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // The error reports the report line number, the line's length and its text,
                    // with the cause as the inner exception.
                    throw new Exception($"Failed to read line {line?.Number}. Length is {line?.Length}{Environment.NewLine}{line}", exception);
                }
            }

            return vouchers.ToArray();
        }

        private void SkipPageBreak(ref Line line)
        {
            if (_lines == null)
            {
                throw new InvalidOperationException();
            }

            // A page header is detected from the line after the cursor, so the current line itself
            // is not tested.
            if (_i + 1 < _lines.Count && IsAtLineBreak())
            {
                if (_i + 7 < _lines.Count)
                {
                    Debug("Skipping page header");
                    // Jumps seven entries ahead, so line becomes the entry seven places after the
                    // current one.
                    line = _lines[_i += 7];
                }
                else
                {
                    Debug("Skipping page header - end of file");
                    line = null;
                    // Moving the cursor to Count ends the outer loop in Read, and the null line
                    // stops the inner ones.
                    _i = _lines.Count;
                }
            }
        }

        private bool IsAtLineBreak()
        {
            if (_lines == null)
            {
                throw new InvalidOperationException();
            }

            // Callers must make sure an entry exists after _i; SkipPageBreak checks this before
            // calling.
            return _lines[_i + 1].Text.Contains("Å P N E   F A K T U R A E R");
        }
    }
}
