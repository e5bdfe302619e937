/*
 * Reads debtors from the first worksheet of an Excel file, one per row. Number, name, street,
 * postal code and city come from columns 0, 1, 3, 5 and 6.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galsarix.Ics.Contracts;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class InfoEasyDebtorFileReader : IDebtorFileReader
    {
        public IEnumerable<IDebtor> Read(Stream stream)
        {
            // An empty stream returns no debtors, and no workbook is loaded.
            if (stream.Length == 0)
                return new IDebtor[0];

            var workBook = Workbook.Load(stream);
            var worksheet = workBook.Worksheets[0];

            List<IDebtor> debtors = new List<IDebtor>();
            // Every row up to index 65536 is visited, so empty rows do not end the scan.
            for (int index = 0; index < 65536; index++)
            {
                try
                {
                    var cells = worksheet.Rows[index].Cells;

                    // Skip column names and empty rows
                    var number = cells.GetValue(0);
                    // Header and filler rows are recognised by column 0 alone: it is empty,
                    // "Kundenr" or "RWT".
                    if (string.IsNullOrEmpty(number) || number == "Kundenr" || number == "RWT")
                        continue;

                    debtors.Add(new Debtor
                    {
                        Number = number,
                        Name = cells.GetValue(1),
                        Address = new Address
                        {
                            Address1 = cells.GetValue(3),
                            ZipCode = cells.GetValue(5),
                            City = cells.GetValue(6)
                        }
                    });
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to read at line " + (index + 1), ex);
                }
            }
            return debtors;
        }
    }
}
