/*
 * Reads debtors from the first worksheet of an Excel workbook, one candidate per row, then keeps
 * one row per customer number. Rows are read into a private Debtor subclass that also carries a
 * primary flag and an address type, which are used only to pick that row.
 */
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class CaterExcelDebtorFileReader : IDebtorFileReader
    {

        public IEnumerable<IDebtor> Read(System.IO.Stream stream)
        {
            var workbook = Workbook.Load(stream);
            if (workbook.Worksheets.Count == 0)
            {
                throw new System.Exception("No work sheets");
            }

            var sheet = workbook.Worksheets[0];

            // Starts at 1 so that the header row at index 0 is skipped.
            var r = 1;
            var n = sheet.Rows.Count();

            var debtors = new List<CaterDebtor>();

            try
            {
                for (; r < n; r++)
                {
                    var cells = sheet.Rows[r].Cells;

                    var number = cells.GetValue(0);
                    // Rows without a customer number, and rows repeating the header text, are
                    // skipped.
                    if (string.IsNullOrEmpty(number)
                        || number == "Kundekonto")
                    {
                        continue;
                    }

                    // Column 5 is split on commas and empty parts are dropped, so for "A,,B,C"
                    // Address1 is "A" and Address2 holds "B" and "C" on separate lines.
                    var address = cells.GetValue(5).Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).RemoveAdjacentDuplicates().ToArray();
                    debtors.Add(new CaterDebtor
                    {
                        Number = number,
                        Name = cells.GetValue(2),
                        Address = new Address
                        {
                            Address1 = address.FirstOrDefault(),
                            Address2 = string.Join(System.Environment.NewLine, address.Skip(1)),
                            ZipCode = cells.GetValue(7),
                            City = cells.GetValue(9)
                        },
                        Email = cells.GetValue(11),
                        Phone = cells.GetValue(13),
                        CellPhone = cells.GetValue(17),
                        AddressType = cells.GetValue(25),
                        Primary = cells.GetValue(23) == "Ja",
                    });
                }
            }
            catch(System.Exception exception)
            {
                // r is a 0-based index, so r + 1 reports the row number as a spreadsheet shows it.
                throw new System.Exception($"Failed to read row {r + 1}", exception);
            }

            // For each customer number a row marked primary wins, then a row whose address type is
            // "Faktura"; on a tie the row read first is kept.
            return debtors.GroupBy(d => d.Number).Select(g => g.OrderByDescending(d => d.Primary).ThenByDescending(d => d.AddressType == "Faktura").First());
        }

        private class CaterDebtor : Debtor
        {
            public bool Primary { get; set; }

            public string AddressType { get; set; }
        }
    }
}
