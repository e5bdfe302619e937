/*
 * Reads debtors lazily from the first worksheet of an Excel workbook, one per row, taking number,
 * name and street address from fixed columns. Reading stops at the first row whose second column
 * is empty.
 */
using System.Collections.Generic;
using System.IO;
using Galsarix.Ics.Contracts;
using Infragistics.Documents.Excel;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class PelverixDebtorsFileReader : IDebtorFileReader
    {
        public IEnumerable<IDebtor> Read(Stream stream)
        {
            var workbook = Workbook.Load(stream);

            // Row 0 is a header: the loop increments before reading, so the first row examined is
            // row 1.
            var row = 0;
            var sheet1 = workbook.Worksheets[0];

            while (!string.IsNullOrEmpty((sheet1.Rows[++row].Cells[1].Value ?? "").ToString()))
            {
                var cells = sheet1.Rows[row].Cells;

                // Column 1 only marks where the data ends; the name comes from column 2. Empty
                // cells become null.
                yield return new Debtor
                {
                    Number = cells[0].Value?.ToString(),
                    Name = cells[2].Value?.ToString(),
                    Address = new Address
                    {
                        Address1 = cells[11].Value?.ToString(),
                        ZipCode = cells[12].Value?.ToString(),
                        City = cells[13].Value?.ToString(),
                    },
                };
            }
        }
    }
}
