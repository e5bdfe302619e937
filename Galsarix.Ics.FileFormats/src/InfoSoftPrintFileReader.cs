/*
 * Parses a printed invoice report in fixed-width text into vouchers by scanning forward through
 * labelled lines. For each block Read skips decoration, takes the debtor name and address from the
 * left-hand segment, then searches for labels such as "Forh.nr", "Fakturert", "Fakturanr",
 * "Bet.frist", "Periode" and "Sum" and reads the values at fixed offsets after them. GoToNextLine
 * and GotoLineContaining advance the shared reader and return the new current line, and
 * insideInvoice makes the next pass skip ahead to the "==============" separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Report)]
    public class InfoSoftPrintFileReader : IInvoiceFileReader
    {
        private readonly AddressExtractor _addressExtractor;

        public InfoSoftPrintFileReader(AddressExtractor addressExtractor)
        {
            _addressExtractor = addressExtractor;
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            List<IVoucher> list = new List<IVoucher>();
            // Set after each block, whether or not a voucher was added, so the next pass discards
            // lines up to the separator before looking for a new block.
            bool insideInvoice = false;

            using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
                while (!reader.EndOfStream)
                {
                    var line = GoToNextLine(reader);

                    if (insideInvoice)
                    {
                        line = GotoLineContaining("==============", reader, line);
                        insideInvoice = false;
                    }

                    if (string.IsNullOrEmpty(line))
                        line = GoToNextLine(reader, line);

                    if (!string.IsNullOrEmpty(line))
                    {
                        Voucher voucher = new Voucher();

                        // Skips decoration lines whose left segment (SubstringTrimWhiteSpace(0,
                        // 32)) holds no letter or digit.
                        while (!string.IsNullOrEmpty(line) &&
                               line.SubstringTrimWhiteSpace(0, 32).All(c => !char.IsLetter(c) && !char.IsNumber(c)))
                            line = GoToNextLine(reader, line, true);

                        var customerAddrSupp1 = string.Empty;
                        // A left segment made only of digits is kept as a leading address line,
                        // and the debtor name is taken from the following line.
                        if (!string.IsNullOrEmpty(line) && line.SubstringTrimWhiteSpace(0, 32).All(char.IsNumber))
                        {
                            customerAddrSupp1 = line.SubstringTrimWhiteSpace(0, 32) + Environment.NewLine;
                            line = GoToNextLine(reader, line, true);
                        }

                        voucher.Debtor = new Debtor
                        {
                            Name = line.SubstringTrimWhiteSpace(0, 32)
                        };

                        // go to address
                        line = GoToNextLine(reader, line, true, true);

                        string customerAddress = customerAddrSupp1 + line.SubstringTrimWhiteSpace(0, 32);

                        // Each step from here reads exactly one raw line, blank or not, without
                        // trimming, so column offsets hold and a blank line can end the address.
                        line = GoToNextLine(reader, line, true, true, 1);

                        string line1 = line.SubstringTrimWhiteSpace(0, 32);
                        line = GoToNextLine(reader, line, true, true, 1);
                        string line2 = line.SubstringTrimWhiteSpace(0, 32);
                        string line3 = null;
                        // A third and a fourth line are read only while the line before was
                        // non-empty.
                        if (!string.IsNullOrEmpty(line2))
                        {
                            line = GoToNextLine(reader, line, true, true, 1);
                            line3 = line.SubstringTrimWhiteSpace(0, 32);
                        }
                        string line4 = null;
                        if (!string.IsNullOrEmpty(line3))
                        {
                            line = GoToNextLine(reader, line, true, true, 1);
                            line4 = line.SubstringTrimWhiteSpace(0, 32);
                        }

                        // When a distinct fourth line exists, the first two lines are joined with
                        // a space into one line; otherwise they are combined with Append.
                        if (!string.IsNullOrEmpty(line4) && (line3 != line4))
                        {
                            line1 = line1 + " " + line2;
                        }
                        else
                        {
                            line1 = line1.Append(line2);
                        }
                        var adresspart = customerAddress.Append(line1).Append(line3).Append(line4).TrimAndReplaceWhiteSpace();

                        voucher.Debtor.Address = this._addressExtractor.Extract(adresspart, false).AsAddress();

                        // The debtor number is read from offset 17 of the text that TrimUntil
                        // leaves after the "Forh.nr" label.
                        line = GotoLineContaining("Forh.nr", reader, line, true);
                        voucher.Debtor.Number = line.TrimUntil("Forh.nr", true).SubstringTrimWhiteSpace(17, null);

                        line = GotoLineContaining("Fakturert", reader, line, true);
                        if (!string.IsNullOrEmpty(line))
                        {
                            // The invoice date must match dd.MM.yy exactly; any other form makes
                            // ParseExact throw and aborts the whole read.
                            voucher.Date = DateTime.ParseExact(
                                line.TrimUntil("Fakturert", true).SubstringTrimWhiteSpace(17, null),
                                "dd.MM.yy", CultureInfo.InvariantCulture);
                        }

                        line = GoToNextLine(reader, line, true);
                        // Only blocks whose next non-blank line contains "Fakturanr" but not
                        // "Bilag til fakt" produce a voucher; other blocks are passed over.
                        if (!string.IsNullOrEmpty(line) && line.Contains("Fakturanr") && !line.Contains("Bilag til fakt"))
                        {
                            if (!string.IsNullOrEmpty(line))
                            {
                                voucher.NumberFormatted = line.TrimUntil("Fakturanr", true).SubstringTrimWhiteSpace(17, null);
                            }

                            line = GotoLineContaining("Bet.frist", reader, line, true);
                            if (!string.IsNullOrEmpty(line))
                            {
                                voucher.DateDue = DateTime.ParseExact(
                                    line.TrimUntil("Bet.frist", true).SubstringTrimWhiteSpace(17, null),
                                    "dd.MM.yy", CultureInfo.InvariantCulture);
                            }

                            line = GotoLineContaining("Periode", reader, line, true);
                            voucher.DebtorReference = line.TrimUntil("Periode", true).SubstringTrimWhiteSpace(17, null);

                            line = GoToNextLine(reader, line, true);

                            // A "Samlefaktura total" line is used as the amount line directly;
                            // otherwise the search moves on to the next line containing "Sum".
                            if (!line.Contains("Samlefaktura total"))
                            {
                                line = GotoLineContaining("Sum", reader, line, true);
                            }

                            if (!string.IsNullOrEmpty(line))
                            {
                                // The amount is parsed from offset 65 using the current culture's
                                // number format.
                                voucher.Amount = decimal.Parse(line.SubstringTrimWhiteSpace(65, null));
                            }

                            line = this.GotoKidLine(reader, line, voucher);
                            if (!string.IsNullOrEmpty(line))
                            {
                                voucher.Kid = line.Split(' ')[0];
                            }

                            list.Add(voucher);
                        }

                        insideInvoice = true;
                    }
                }

            return list.ToArray();
        }

        /// <summary>
        /// Returns the current line unchanged when it is non-empty and no forced step is asked for.
        /// Otherwise it reads until a line is non-empty, reading at least one line when
        /// alwaysGoAtLeastOneLine is set and at most maxLinesToRead lines when a limit is given.
        /// For example, a limit of 1 with a forced step reads exactly one line even if it is blank.
        /// Returns null when the stream is already at its end on entry.
        /// </summary>
        private string GoToNextLine(StreamReader reader, string line = null, bool alwaysGoAtLeastOneLine = false, bool doNotTrim = false, int? maxLinesToRead = null)
        {
            line = line ?? "";
            var readLines = 0;
            if (reader != null && !reader.EndOfStream)
            {
                while (!reader.EndOfStream && (readLines < maxLinesToRead || maxLinesToRead == null) && (alwaysGoAtLeastOneLine && readLines == 0 || string.IsNullOrEmpty(line)))
                {
                    line = reader.ReadLine();
                    if (!doNotTrim)
                    {
                        line = line.TrimAndReplaceWhiteSpace();
                    }

                    readLines++;
                }

                return line;
            }

            return null;
        }

        /// <summary>
        /// Advances until the current line contains searchWord, stopping early on an empty or null
        /// line. With alwaysGoAtLeastOneLine it first steps past the current line, even if that
        /// line already contains the word.
        /// </summary>
        private string GotoLineContaining(string searchWord, StreamReader reader, string line, bool alwaysGoAtLeastOneLine = false)
        {
            for (var doneLines = 0; (!string.IsNullOrEmpty(line) || doneLines == 0) && (alwaysGoAtLeastOneLine && doneLines == 0 || !string.IsNullOrEmpty(line) && !line.Contains(searchWord)); doneLines++)
            {
                line = this.GoToNextLine(reader, line, true);
            }

            return line;
        }

        private string GotoKidLine(StreamReader reader, string line, Voucher voucher)
        {
            // Scans for a line containing both the debtor number and the voucher number, stopping
            // at an empty line or a separator; each newly read line has leading '¤' characters
            // stripped.
            while (!string.IsNullOrEmpty(line) && (!line.Contains(voucher.Debtor.Number) || !line.Contains(voucher.Number.ToString())) && !IsLastLine(line))
            {
                line = this.GoToNextLine(reader, line, true).TrimStart('¤').TrimAndReplaceWhiteSpace();
            }

            // The found line is accepted only if it is not the separator and holds no letters;
            // otherwise an empty string is returned and no KID is set.
            if (!string.IsNullOrEmpty(line) && !IsLastLine(line) && !line.Any(char.IsLetter))
            {
                return line;
            }

            return string.Empty;
        }

        /// <summary>
        /// A block ends at a line that starts with seventeen '=' characters once its whitespace is
        /// normalised.
        /// </summary>
        private static bool IsLastLine(string line) => (line != null) && line.TrimAndReplaceWhiteSpace().StartsWith("=================");
    }
}
