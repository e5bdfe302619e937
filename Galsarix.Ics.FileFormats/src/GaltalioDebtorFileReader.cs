/*
 * Turns a semicolon-separated debtor export into debtor objects. ReadStream yields one CsvLine per
 * text line with a running line number, and Read drops the first line and maps fixed column
 * positions onto each Debtor.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    public class GaltalioDebtorFileReader : IDebtorFileReader
    {
        public IEnumerable<Contracts.IDebtor> Read(Stream stream)
        {
            // Nothing is read until the result is enumerated. Columns 3 and 4 are never used, and
            // Trim keeps Name free of a stray space when either name column is empty.
            return ReadStream(stream)
                .Skip(1) // Header is the first line
                .Select(csv => new Debtor
                {
                    Number = csv[0],
                    Name = (csv[1] + " " + csv[2]).Trim(),
                    Address = new Address
                    {
                        Address1 = csv[5],
                        ZipCode = csv[6],
                        City = csv[7],
                    },
                    CellPhone = csv[9],
                    Phone = csv[8],
                    Email = csv[10]
                });
        }

        private IEnumerable<CsvLine> ReadStream(Stream stream)
        {
            using var streamReader = new StreamReader(stream);
            var lineNumber = 1;
            string line;
            while ((line = streamReader.ReadLine()) != null)
                yield return new CsvLine(lineNumber++, line, ";", ';', "\"");
        }
    }
}
