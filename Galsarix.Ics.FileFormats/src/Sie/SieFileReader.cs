/*
 * Reads SIE text from a stream and turns each #VER block and its #TRANS lines into a voucher with
 * ledger transactions. The whole stream is decoded with the chosen encoding, split into numbered
 * non-empty lines, and walked by index. MergeLines joins lines whose quoted text spans a line
 * break, using CountQuotes to tell whether a quote is still open. Lines that are not #VER headers
 * are skipped, and any failure is rethrown with a line position attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Sie
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class SieFileReader : IPaymentFileReader, IInvoiceFileReader
    {
        /// <summary>
        /// This is the encoding used to decode the stream; the parameterless constructor uses
        /// SieDefinition.Encoding.
        /// </summary>
        private readonly Encoding _encoding;

        public SieFileReader(Encoding encoding)
        {
            _encoding = encoding;
        }

        public SieFileReader() : this(SieDefinition.Encoding)
        {
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            string content;
            // Disposing the StreamReader also closes the caller's stream.
            using (var sr = new StreamReader(stream, _encoding))
            {
                content = sr.ReadToEnd();
            }

            // Numbers are assigned before empty lines are filtered out, so each Line keeps its
            // one-based position in the file. Splitting on \n alone leaves a trailing \r in the
            // text of CRLF lines.
            var lines = content.Split('\n').Select((l, index) => new Line(index + 1, l)).Where(l => !string.IsNullOrEmpty(l.Text)).ToArray();

            var vouchers = new List<IVoucher>();

            for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
            {
                try
                {
                    var line = lines[lineIndex].Text;

                    // When a quoted text spans lines, this pulls the continuation lines into line
                    // and moves lineIndex to the last line consumed.
                    lineIndex = MergeLines(lineIndex, lines, ref line);

                    // Tabs are treated as spaces and the tag is matched case-insensitively.
                    if (line.Replace("\t", " ")
                        .StartsWith("#VER ", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Backslash-escaped quotes are rewritten as doubled quotes before the line
                        // is split into space-separated fields with '"' as the quote character.
                        var verData = CsvExtensions.SplitCsv(line.Replace("\\\"", "\"\""), "\\s", ' ', true, '"');

                        // Series and number are concatenated, so series A and number 12 give A12.
                        // Field 3 must be an eight-digit date, and field 4 is the voucher text
                        // with its quotes removed.
                        var voucher = new Voucher
                        {
                            NumberFormatted = verData[1].Trim().Trim('"') + verData[2].Trim().Trim('"'),
                            Date = verData[3].Trim().ParseDateExact("yyyyMMdd", SieDefinition.Culture),
                            Text = verData[4].Trim().Trim('"'),
                            VoucherType = Library.VoucherType.Other
                        };

                        var transactions = new List<LedgerTransaction>();
                        
                        // Skips the #VER line and the line after it, which is expected to hold the
                        // opening brace, so the next line should be the first #TRANS.
                        lineIndex += 2;

                        // Collects #TRANS lines until any other line, normally the closing brace,
                        // is reached. Unlike the #VER match, this check is case-sensitive.
                        while ((line = lines[lineIndex].Text).Replace("\t", " ").StartsWith("#TRANS "))
                        {
                            lineIndex = MergeLines(lineIndex, lines, ref line);

                            var transData = CsvExtensions.SplitCsv(line.Replace("\\\"", "\"\""), "\\s", ' ', true, '"');
                            // Field 3 is the amount. Field 2, which holds the dimension list in
                            // the writer's layout, is not read.
                            var amount = transData[3].ToDecimal(SieDefinition.Culture, null);
                            // A positive amount becomes a debit and a negative one a credit, so
                            // -250.00 gives Debit 0 and Credit 250.00. A missing date falls back
                            // to the voucher date, and any row text is combined with the voucher
                            // text.
                            transactions.Add(new LedgerTransaction
                            {
                                AccountNumber = transData[1].Trim(),
                                Debit = amount < decimal.Zero ? decimal.Zero : amount,
                                Credit = amount < decimal.Zero ? -amount : decimal.Zero,
                                Date = transData.ElementAtOrDefault(4)?.Trim().ParseDateExactNullable("yyyyMMdd", SieDefinition.Culture) ?? voucher.Date,
                                VoucherType = voucher.VoucherType,
                                LedgerType = Library.LedgerType.Open,
                                Text = transData.ElementAtOrDefault(5) == null ? voucher.Text : voucher.Text.Append(transData[5].Trim().Trim('"'), null, true),
                                VoucherNumber = voucher.NumberFormatted
                            });
                            // Moves past the consumed #TRANS line. Once the loop stops, the for
                            // loop's increment steps over the closing brace.
                            lineIndex++;
                        }

                        voucher.LedgerTransactions = transactions.ToArray();
                        // The voucher amount is the sum of debits, so rows of 100 and -100 give
                        // 100.
                        voucher.Amount = transactions.Sum(t => t.Debit);

                        vouchers.Add(voucher);
                    }
                }
                catch (Exception ex)
                {
                    // The position reported is the one-based index into the non-empty lines.
                    throw new Exception("Failed to read at line " + (lineIndex + 1), ex);
                }
            }

            return vouchers;
        }

        private static int MergeLines(int i, Line[] lines, ref string line)
        {
            // An odd count of unescaped quotes means a quoted string is still open, so the next
            // line is appended after a newline.
            while (i < lines.Length && CountQuotes(line) % 2 == 1)
            {
                i++;
                line += Environment.NewLine + lines[i].Text;
                // It then keeps appending lines that contain no quote until one that might close
                // the string arrives; the outer loop then recounts.
                while (i < lines.Length && !lines[i].Text.Contains("\""))
                {
                    i++;
                    line += Environment.NewLine + lines[i].Text;
                }
            }

            // Returns the index of the last merged line, or i unchanged when no quote was open.
            return i;
        }

        private static int CountQuotes(string text)
        {
            var count = 0;
            for (int j = 0; j < text.Length; j++)
            {
                // A backslash skips the next character, so an escaped quote is not counted. For
                // example, "a \" b counts one quote, which is odd, so the string is still open.
                if (text[j] == '\\') j++;
                else if (text[j] == '"') count++;
            }
            return count;
        }
    }
}
