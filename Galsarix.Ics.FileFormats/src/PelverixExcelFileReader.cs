/*
 * Reads invoices from the first worksheet of an Excel workbook, building one voucher with its
 * debtor from the fixed columns of each row. Rows are read lazily from row 1 until a row's second
 * column is empty. Excel date serial numbers are converted using the workbook's date settings.
 * Amounts go through ToDecimal, which accepts native numbers as well as Norwegian-formatted text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Infragistics.Documents.Excel;
using Infragistics.Documents.Excel.CalcEngine;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Excel files from Pelverix
    /// </summary>
    [Obsolete("No longer used")]
    [FileFormatType(FileFormatType.Excel)]
    public class PelverixExcelFileReader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var wb = Workbook.Load(stream);

            var row = 0;
            var sheet1 = wb.Worksheets[0];

            // The pre-increment skips the header row at index 0. The loop ends at the first row
            // whose second column, which also holds the debtor name, is null or empty.
            while (!string.IsNullOrEmpty((sheet1.Rows[++row].Cells[1].Value ?? "").ToString()))
            {
                var cells = sheet1.Rows[row].Cells;

                var debtor = new Debtor
                {
                    Number = cells[0].Value?.ToString(),
                    Name = cells[1].Value?.ToString(),
                    Address = new Address
                    {
                        Address1 = cells[2].Value?.ToString(),
                        ZipCode = cells[3].Value?.ToString(),
                        City = cells[4].Value?.ToString(),
                        CountryCode = cells[5].Value?.ToString(),
                    },
                };

                yield return new Voucher
                {
                    Debtor = debtor,
                    NumberFormatted = cells[7].Value?.ToString(),
                    Date = ExcelCalcValue.ExcelDateToDateTime(wb, Convert.ToDouble(cells[8].Value)).GetValueOrDefault(DateTime.Today),
                    DateDue = ExcelCalcValue.ExcelDateToDateTime(wb, Convert.ToDouble(cells[9].Value)),
                    Currency = cells[10].Value?.ToString(),
                    Amount = ToDecimal(cells[11].Value),
                    Kid = cells[19].Value?.ToString(),
                };
            }
        }

        /// <summary>
        /// Tries a plain conversion first, which takes numeric cell values as they are and parses
        /// text with the current culture; a null value gives 0 here. If that throws, the trimmed
        /// text is parsed as nb-NO, where comma is the decimal separator.
        /// </summary>
        private static decimal ToDecimal(object value)
        {
            try
            {
                return Convert.ToDecimal(value);
            }
            catch
            {
                // try decimal value in Norwegian format
                try
                {
                    return Convert.ToDecimal(
                        value?.ToString().Trim(),
                        CultureInfo.GetCultureInfo("nb-NO"));
                }
                catch
                {
                    // The message shows the offending value; the underlying conversion errors are
                    // not attached.
                    throw new Exception($"'{value}' is not a valid amount");
                }
            }
        }
    }
}
