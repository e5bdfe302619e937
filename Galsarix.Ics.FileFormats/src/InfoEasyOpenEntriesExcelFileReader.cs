/*
 * Reads open entries from the first worksheet of an Excel report grouped by customer. A row whose
 * column 0 starts with "Kundenr" opens a block and gives the debtor number and name. The reader
 * then turns rows into vouchers until it reaches a blank row or a "Sum..." row. Rows with text in
 * column 0 become ordinary vouchers and rows without it become payments. All vouchers in a block
 * share one Debtor instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class InfoEasyOpenEntriesExcelFileReader : IInvoiceFileReader
    {
        private readonly CultureInfo _norwegian = CultureInfo.GetCultureInfo("nb-NO");

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            if (stream.Length == 0)
                return new IVoucher[0];

            var worksheet = Workbook.Load(stream).Worksheets[0];

            List<IVoucher> invoices = new List<IVoucher>();
            for (int index = 0; index < 65536; index++)
            {
                try
                {
                    var row = worksheet.Rows[index];

                    var indicator = row.GetValue(0);
                    if (!string.IsNullOrEmpty(indicator) && indicator.StartsWith("Kundenr"))
                    {
                        var debtor = new Debtor()
                        {
                            Number = row.GetValue(1),
                            Name = row.GetValue(2)
                        };
                        // Moves past the Kundenr row and any following rows whose column 0 is
                        // empty. Entries start at the first row that has text there.
                        do
                        {
                            if (index >= 65536)
                                break;
                            row = worksheet.Rows[++index];
                        } while (string.IsNullOrEmpty(row.GetValue(0)));

                        if (index >= 65536)
                            break;

                        while (index < 65536)
                        {
                            row = worksheet.Rows[index];
                            // A block ends on a row with both columns 0 and 1 empty, or when
                            // column 0 starts with "Sum...". Index stays on that row, so the outer
                            // loop's increment skips it.
                            if (string.IsNullOrEmpty(row.GetValue(0)) && string.IsNullOrEmpty(row.GetValue(1))
                                || row.GetValue(0).StartsWith("Sum..."))
                                break;

                            if (!row.GetValue(0).IsNullOrEmpty())
                            {
                                // Remainder is column 8 minus column 9, so 1500 and 500 give 1000.
                                // The due date comes from column 6.
                                invoices.Add(new Voucher()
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
                                // Payment rows carry their number in column 1. Their amounts sit
                                // one column further left, so the remainder is column 7 minus
                                // column 8, and no due date is read.
                                invoices.Add(new Voucher()
                                {
                                    InvoiceNumber = row.GetValue(0),
                                    NumberFormatted = row.GetValue(1),
                                    Date = GetDate(row, 2),
                                    VoucherTypeCode = row.GetValue(4),
                                    Text = row.GetValue(5),
                                    Remainder = row.Cells.GetDecimal(7) - row.Cells.GetDecimal(8),
                                    Debtor = debtor,
                                    VoucherType = VoucherType.Payment
                                });
                            }

                            index++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to read at line " + (index + 1), ex);
                }
            }
            return invoices;
        }

        /// <summary>
        /// Reads the cell as day.month.two-digit-year under nb-NO rules.
        /// </summary>
        private DateTime GetDate(WorksheetRow row, int index)
        {
            return row.Cells.GetDate(index, _norwegian, "dd.MM.yy");
        }
    }
}
