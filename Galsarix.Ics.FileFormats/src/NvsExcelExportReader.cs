/*
 * Loads an Excel workbook through Infragistics and reads invoice rows from its first worksheet,
 * starting below the header row. Reading stops at the first row whose column 0 is empty. Each row
 * gets a KID built from column 6 with an appended zero. Amounts are parsed as Norwegian-formatted
 * text, and dates are parsed as whole OLE Automation day numbers. Every value is read through cell
 * text, so cells that hold numbers must also render as parseable strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Reflection.Emit;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    [Obsolete]
    public class NvsExcelExportReader : IInvoiceFileReader
    {
        /// <summary>
        /// Norwegian formatting uses a comma as the decimal separator, so "1234,50" parses as
        /// 1234.50.
        /// </summary>
        private static readonly CultureInfo Norwegian = CultureInfo.GetCultureInfo("nb-NO");

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var ws = Workbook.Load(stream).Worksheets[0];

            var result = new List<IVoucher>();
            var rows = ws.Rows;

            // A null cell value counts as empty, so the first blank cell in column 0 ends the
            // list.
            for (var i = 1; !string.IsNullOrEmpty((rows[i].Cells[0].Value ?? "").ToString()); i++)
            {
                try
                {
                    var cells = rows[i].Cells;
                    // A null column 6 still yields "0" because string concatenation treats null as
                    // empty.
                    var con = cells[6].Value + "0";
                    var kid = Kid.GenerateStandardKid(con, con.Length, "", 0);

                    var inv = new Voucher
                    {
                        Debtor = new Debtor
                        {
                            Number = cells.GetValue(0),
                            Name = cells.GetValue(1),
                            Address = new Address
                            {
                                Address1 = cells.GetValue(2),
                                Address2 = cells.GetValue(3),
                                ZipCode = cells.GetValue(4),
                                City = cells.GetValue(5)
                            }
                        },
                        Amount = decimal.Parse(cells.GetValue(9), Norwegian),
                        Kid = kid
                    };
                    inv.SetNumberFormatted(kid);
                    // long.Parse accepts only whole numbers, so a serial date with a time fraction
                    // such as "45000.5" throws and aborts the read.
                    inv.Date = DateTime.FromOADate(long.Parse(cells.GetValue(7)));
                    inv.DateDue = DateTime.FromOADate(long.Parse(cells.GetValue(8)));

                    result.Add(inv);
                }
                catch (Exception ex)
                {
                    // i is the zero-based sheet row index starting at 1, so i + 1 is the row
                    // number as shown in Excel; the first data row reports as row 2.
                    throw new Exception("Failed to read row " + (i + 1), ex);
                }
            }

            return result;
        }
    }
}
