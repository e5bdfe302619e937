/*
 * Turns a tab- or semicolon-separated SAP export into invoice vouchers grouped by debtor. Read
 * scans for a row whose second column contains "Debitor", builds a Debtor from the labelled rows
 * that follow it, then turns each following row with a value in column 9 into a Voucher for that
 * debtor. It repeats until the stream ends. GotoLineContaining, GoToNextLine and SplitCsv do the
 * line walking and splitting. They share one StreamReader position and the instance's current
 * delimiter, so the order of calls decides which row each step sees.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Unity;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class SapCsvInvoiceFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Culture used to parse the invoice and due dates in columns 11 and 22.
        /// </summary>
        private static readonly CultureInfo Norwegian = new CultureInfo("nb-NO");

        private readonly Encoding _encoding;
        /// <summary>
        /// Not readonly: SplitCsv can switch it, and the new value stays for later lines and later
        /// Read calls on the same instance.
        /// </summary>
        private char _delimiter;
        /// <summary>
        /// Falls back to the Windows code page 1252 encoding.
        /// </summary>
        public SapCsvInvoiceFileReader() : this(Encoding.GetEncoding(1252))
        {
        }

        [InjectionConstructor]
        public SapCsvInvoiceFileReader(Encoding encoding)
        {
            _encoding = encoding;
            _delimiter = '\t';
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            List<IVoucher> invoices = new List<IVoucher>();

            using (var sr = new StreamReader(stream, _encoding))
            {
                int toProcess = 0;

                while (!sr.EndOfStream)
                {
                    toProcess++;

                    if (toProcess < 5) continue;

                    //Find the first line containing 'Debitor' in the second column:
                    var line = GotoLineContaining(sr, "Debitor", 1, null, true);

                    // SplitCsv returns an empty array for null, so splitting before the null check
                    // cannot throw. A null line means the stream ended without another Debitor
                    // row.
                    var splitedLine = SplitCsv(line);
                    if (string.IsNullOrEmpty(line)) continue;
                    //    There is an invoice if the line isn't null. Proceed with combining debitor info with invoices
                    var debitor = new Debtor
                    {
                        Number = splitedLine[3],
                        Address = new Address(),
                    };
                    // Debtor detail rows carry a label in column 8 and a value in column 10. They
                    // are matched in this fixed order, and only a matched row moves the reader on.
                    line = GoToNextLine(sr, line, true);
                    splitedLine = SplitCsv(line);

                    if (splitedLine[8] == "Navn")
                    {
                        debitor.Name = splitedLine[10];
                        line = GoToNextLine(sr, line, true);
                        splitedLine = SplitCsv(line);
                    }

                    if (splitedLine[8] == "Gate")
                    {
                        debitor.Address.Address1 = splitedLine[10];
                        line = GoToNextLine(sr, line, true);
                        splitedLine = SplitCsv(line);
                    }

                    if (splitedLine[8] == "Postnummer")
                    {
                        debitor.Address.ZipCode = splitedLine[10];
                        line = GoToNextLine(sr, line, true);
                        splitedLine = SplitCsv(line);
                    }

                    if (splitedLine[8] == "Sted")
                    {
                        debitor.Address.City = splitedLine[10];
                        line = GoToNextLine(sr, line, true);
                        splitedLine = SplitCsv(line);
                    }

                    // The Region row is stepped over but not stored.
                    if (splitedLine[8] == "Region")
                    {
                        line = GoToNextLine(sr, line, true);
                        splitedLine = SplitCsv(line);
                    }

                    // The Land row is not read past here; the first GoToNextLine in the invoice
                    // loop does that.
                    if (splitedLine[8] == "Land")
                        debitor.Address.CountryCode = splitedLine[10];

                    //Invoices sorted by debitor
                    while (true)
                    {
                        line = GoToNextLine(sr, line, true);
                        splitedLine = SplitCsv(line);

                        // This is null when the row has fewer than 10 columns, and also at end of
                        // stream, where SplitCsv(null) gives an empty array. Either case ends this
                        // debtor's invoices.
                        var realId = GetColumnSafe(splitedLine, 9);
                        if (string.IsNullOrEmpty(realId))
                        {
                            break;
                        }

                        // Every invoice in this loop shares the same Debtor instance. For the
                        // amount, "1.234,50" loses its thousands dots to give "1234,50", then the
                        // comma becomes the invariant "." to give 1234.50.
                        var invoice = new Voucher
                        {
                            Debtor = debitor,
                            NumberFormatted = realId,
                            Date = DateTime.Parse(splitedLine[11], Norwegian),
                            DateDue = DateTime.Parse(splitedLine[22], Norwegian),
                            Amount = decimal.Parse(splitedLine[24]
                                .Replace(".", "")
                                .Replace(",", CultureInfo.InvariantCulture.NumberFormat.CurrencyDecimalSeparator), NumberStyles.Any, CultureInfo.InvariantCulture),
                            Currency = splitedLine[25]
                        };

                        invoices.Add(invoice);
                    }
                }
            }

            return invoices.ToArray();
        }

        /// <summary>
        /// With a null line and alwaysGoAtLeastOneLine set, the first pass reads the next non-blank
        /// line. Later passes keep reading while column colIndex of the current line lacks
        /// searchWord. The loop stops at a match or when GoToNextLine returns null at end of
        /// stream, and that null is returned.
        /// </summary>
        public string GotoLineContaining(StreamReader reader, string searchWord, int colIndex, string line = null,
            bool alwaysGoAtLeastOneLine = false)
        {
            for (int i = 0; (string.IsNullOrEmpty(line) && i == 0 || !string.IsNullOrEmpty(line)) &&
                            ((alwaysGoAtLeastOneLine && i == 0) || (!string.IsNullOrEmpty(line) && GetColumnSafe(line, colIndex)?.Contains(searchWord) != true)); i++)
                line = GoToNextLine(reader, line, true);
            return line;
        }

        private string[] SplitCsv(string line)
        {
            if (string.IsNullOrEmpty(line)) return new string[0];

            // A line with no current delimiter and more than five semicolons switches to ';'. More
            // than five tabs always switches back to tab.
            if (!line.Contains(_delimiter) && line.Count(c => c == ';') > 5) _delimiter = ';';
            if (line.Count(c => c == '\t') > 5) _delimiter = '\t';

            return line.Split(_delimiter);
        }

        private string GetColumnSafe(string line, int colIndex)
        {
            return GetColumnSafe(SplitCsv(line), colIndex);
        }

        /// <summary>
        /// Returns null instead of throwing when the row is too short.
        /// </summary>
        private static string GetColumnSafe(string[] csv, int colIndex)
        {
            if (colIndex >= csv.Length) return null;
            return csv[colIndex];
        }
        /// <summary>
        /// Reads one line when alwaysGoAtLeastOneLine is set, then keeps reading while the line is
        /// blank or whitespace. maxLinesToRead caps the number of reads when it is given.
        /// </summary>
        private static string GoToNextLine(StreamReader reader, string line = null, bool alwaysGoAtLeastOneLine = false,
            int? maxLinesToRead = null)
        {
            // Treating null as empty makes the whitespace test pass, so a call without a current
            // line reads on.
            if (line == null) line = "";
            int timesRead = 0;
            if (reader != null && !reader.EndOfStream)
            {
                while (!reader.EndOfStream && (!maxLinesToRead.HasValue || timesRead < maxLinesToRead) &&
                       ((alwaysGoAtLeastOneLine && timesRead == 0) || line.IsNullOrWhiteSpace()))
                {
                    line = reader.ReadLine();
                    timesRead += 1;
                }

                // Null comes back only when the reader was already at end of stream on entry.
                if (line != null) return line;
            }

            return null;
        }
    }
}
