/*
 * Reads an open-entries spreadsheet into vouchers. The first worksheet is scanned row by row for a
 * "Kundenr" row in column 0, which opens a debtor block. The entry rows under that row become
 * vouchers sharing that debtor, until a blank row or a "Sum..." row ends the block. Any exception
 * raised while reading is rethrown with the 1-based row number.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;
using System;

namespace Galsarix.Ics.FileFormats.InfoEasy
{
    [FileFormatType(FileFormatType.Excel)]
    public class InfoEasyOpenEntriesExcelFileReader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {

            // An empty stream yields no vouchers instead of being handed to the workbook loader.
            if (stream.Length == 0)
            {
                return new IVoucher[0];
            }

            var sheet = Workbook.Load(stream).Worksheets[0];
            var list = new List<IVoucher>();
            // The scan is bounded at 0x10000 rows. The inner loops advance index too, so the outer
            // loop resumes after the row that closed a block.
            for (var index = 0; index < 0x10000; index++)
            {
                try
                {
                    var row = sheet.Rows[index];
                    var cellValue = row.GetValue(0);
                    if (!string.IsNullOrEmpty(cellValue) && cellValue.StartsWith("Kundenr"))
                    {
                        // Debtor number and name sit in columns 1 and 2 of the "Kundenr" row.
                        var debtor = new Debtor
                        {
                            Number = row.GetValue(1),
                            Name = row.GetValue(2)
                        };
                        // Skips the "Kundenr" row and any following rows whose column 0 is empty,
                        // stopping at the first row with text in column 0.
                        do
                        {
                            if (index >= 0x10000)
                            {
                                break;
                            }

                            row = sheet.Rows[++index];
                        }
                        while (string.IsNullOrEmpty(row.GetValue(0)));

                        while (index < 0x10000)
                        {
                            row = sheet.Rows[index];
                            // A block ends when columns 0 and 1 are both empty or when column 0
                            // starts with "Sum...".
                            if ((string.IsNullOrEmpty(row.GetValue(0)) && string.IsNullOrEmpty(row.GetValue(1))) || row.GetValue(0).StartsWith("Sum..."))
                            {
                                break;
                            }

                            // Rows with a value in column 0 are open entries: the number comes
                            // from column 0, the due date from column 6, and the remainder is
                            // column 8 minus column 9, so 1000 and 250 give 750.
                            if (!row.GetValue(0).IsNullOrEmpty())
                            {
                                list.Add(new Voucher
                                {
                                    NumberFormatted = row.GetValue(0),
                                    Date = GetDate(row, 2),
                                    VoucherTypeCode = row.GetValue(4),
                                    Text = row.GetValue(5),
                                    DateDue = GetDate(row, 6),
                                    Remainder = row.Cells.GetDecimal(8) - row.Cells.GetDecimal(9),
                                    Debtor = debtor
                                });
                            }
                            else
                            {
                                // Rows with column 0 empty are read as balance transfers: the
                                // number comes from column 1, the remainder is column 7 minus
                                // column 8, and no due date is set.
                                list.Add(new Voucher
                                {
                                    InvoiceNumber = row.GetValue(0),
                                    NumberFormatted = row.GetValue(1),
                                    Date = GetDate(row, 2),
                                    VoucherTypeCode = row.GetValue(4),
                                    Text = row.GetValue(5),
                                    Remainder = row.Cells.GetDecimal(7) - row.Cells.GetDecimal(8),
                                    Debtor = debtor,
                                    VoucherType = VoucherType.BalanceTransfer
                                });
                            }
                            index++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // index is zero-based, so one is added to report the row as a spreadsheet user
                    // counts it.
                    throw new Exception("Failed to read at line " + (index + 1).ToString(), ex);
                }
            }
            return list;
        }

        /// <summary>
        /// Dates are parsed with the nb-NO culture in the day.month.two-digit-year pattern.
        /// </summary>
        DateTime GetDate(WorksheetRow row, int index)
        {
            return row.Cells.GetDate(index, _norwegian, "dd.MM.yy");
        }

        private readonly CultureInfo _norwegian = CultureInfo.GetCultureInfo("nb-NO");
    }
}
