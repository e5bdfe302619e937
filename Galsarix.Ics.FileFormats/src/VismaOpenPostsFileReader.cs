/*
 * Reads the first worksheet of an open-items report grouped by debtor. A row whose first cell
 * matches a debtor number is followed by item rows, up to a row whose first cell starts with "sum
 * åpne poster", compared case-insensitively via ToLower. Debtors must be assigned before Read, and
 * each group header must match exactly one of them. Vouchers are built eagerly, and any failure is
 * rethrown with the row index reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;
using Infragistics.Documents.Excel.CalcEngine;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class VismaOpenPostsFileReader : IInvoiceFileReader
    {
        public IEnumerable<IDebtor> Debtors { get; set; }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            if (Debtors == null)
            {
                throw new Exception("Debtors must be set before reading invoices");
            }

            var wb = Workbook.Load(stream);
            var rows = wb.Worksheets[0].Rows;
            var vouchers = new List<IVoucher>();
            var i = 0;
            try
            {
                for (; i < rows.Count(); i++)
                {
                    WorksheetCellCollection cells = rows.GetCells(i);

                    var firstColumn = cells.GetValue(0);
                    // Single throws if no debtor, or more than one, has this number, which aborts
                    // the whole read.
                    var debtor = Debtors.Single(d => d.Number == firstColumn);
                    // Moves past the debtor header row to the first item row.
                    i++;

                    cells = rows.GetCells(i);
                    firstColumn = cells.GetValue(0);

                    // In item rows, column 0 is the date serial, 1 the number, 3 the text, 4 an
                    // optional due-date serial and 7 the amount.
                    while (!firstColumn.ToLower().StartsWith("sum åpne poster"))
                    {
                        vouchers.Add(new Voucher
                        {
                            Debtor = debtor.AsDebtor(),
                            Date = ExcelCalcValue.ExcelDateToDateTime(wb, System.Convert.ToDouble(cells.GetValue(0))) ?? DateTime.Today,
                            DateDue = string.IsNullOrEmpty(cells.GetValue(4)) ? (DateTime?)null : ExcelCalcValue.ExcelDateToDateTime(wb, System.Convert.ToDouble(cells.GetValue(4))),
                            NumberFormatted = cells.GetValue(1),
                            Amount = decimal.Parse(cells.GetValue(7)),
                            Text = cells.GetValue(3)
                        });
                        // The loop stops on the sum row, and the for loop's own increment then
                        // moves past it to the next debtor header.
                        i++;
                        cells = rows.GetCells(i);
                        firstColumn = cells.GetValue(0);
                    }
                }
            }
            catch (Exception e)
            {
                // i is the zero-based row index that was being read when the failure occurred.
                throw new Exception("Failed to parse file at index " + i, e);
            }
            return vouchers;
        }
    }
}
