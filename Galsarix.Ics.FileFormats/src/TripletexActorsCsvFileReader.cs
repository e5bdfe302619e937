/*
 * Reads a semicolon-separated contact export in code page 1252 into debtors. The whole stream is
 * read first and split on any line ending. Split turns each non-empty line into a CsvLine carrying
 * its physical line number, and the first such line is skipped as the header. Rows with an empty
 * first column are left out, and any other failure is rethrown with the line number and text.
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
    [Obsolete("Not used")]
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class TripletexActorsCsvFileReader : IDebtorFileReader
    {
        private static readonly CultureInfo Norwegian = new CultureInfo("nb-NO");

        public IEnumerable<IDebtor> Read(Stream stream)
        {
            string formatted;
            using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
                formatted = reader.ReadToEnd();

            var debtors = new List<IDebtor>();

            // The list is filled eagerly, so parse errors surface when Read is called, not when
            // the result is enumerated.
            foreach (var line in Split(formatted.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)).Skip(1))
            {
                try
                {
                    var number = line[0];
                    if (string.IsNullOrEmpty(number))
                        continue;
                    // Columns 1 and 6 are not read.
                    var debtor = new Debtor
                    {
                        Number = number,
                        Name = line[2],
                        OrganisationNumber = line[3],
                        Phone = line[4],
                        CellPhone = line[5],
                        Email = line[7],
                        Address = new Address
                        {
                            Address1 = line[8],
                            Address2 = line[9],
                            ZipCode = line[10],
                            City = line[11],
                            Country = line[12],
                        }
                    };
                    debtors.Add(debtor);
                }
                catch (Exception exc)
                {
                    throw new Exception("Failed to parse line " + line.LineNumber + Environment.NewLine + line.GetText(), exc);
                }
            }

            return debtors;
        }

        private static IEnumerable<CsvLine> Split(IEnumerable<string> lines)
        {
            // Numbering starts at 1 and also advances past empty lines, so LineNumber matches the
            // line's place in the file even though empty lines yield nothing.
            var lineNumber = 1;
            foreach (var line in lines)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    var text = line;
                    if (text.StartsWith(";"))
                        text = "\"\"" + text; //This is the empty first field
                    yield return new CsvLine(lineNumber, text, ";", ';', "\"");
                }

                lineNumber++;
            }
        }
    }
}
