/*
 * Builds an Excel 2007 workbook of open balances per debtor and currency, with an aging breakdown,
 * and saves it to the given stream. The header row is written first, then one row per
 * debtor-and-currency group. A single column counter is reset for each row, so the optional
 * currency column shifts the later columns the same way in the header and the data rows.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Infragistics.Documents.Excel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    public class ExcelDebtorBalanceFileWriter : IVoucherFileWriter
    {
        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            var workbook = new Workbook(WorkbookFormat.Excel2007);
            // If any voucher has a currency, every row gets the currency column, even when its own
            // currency is empty.
            var hasCurrency = vouchers.Any(v => !string.IsNullOrEmpty(v.Currency));
            var worksheet = workbook.Worksheets.Add(Translations.Invoices);
            var cells = worksheet.Rows[0].Cells;
            // Starting at -1 lets each pre-increment write column 0 first; after the header, index
            // holds the last header column, which the styling loop uses as its bound.
            var index = -1;

            cells[++index].Value = Translations.CustomerNumber;
            cells[++index].Value = Translations.Name;
            if (hasCurrency)
            {
                cells[++index].Value = Translations.Currency;
            }
            cells[++index].Value = Translations.Remainder;
            cells[++index].Value = Translations.NotOverdue;
            cells[++index].Value = Translations.XDays.FormatString("1-29");
            cells[++index].Value = Translations.XDays.FormatString("30-59");
            cells[++index].Value = Translations.XDays.FormatString("60-89");
            cells[++index].Value = Translations.XDays.FormatString("90+");

            for (var // Header
                 i = 0; i <= index; i++)
            {
                cells[i].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                cells[i].CellFormat.BottomBorderColorInfo = Color.Black;
                cells[i].CellFormat.BottomBorderStyle = CellBorderLineStyle.Medium;
            }

            // rowIndex + 1 places the first group in row 1, directly below the header.
            foreach (var p in vouchers
                .GroupBy(v => new { v.Debtor.Number, v.Currency })
                .OrderBy(g => g.Key.Number, new NumberSortComparer())
                .Select((g, rowIndex) => new { Group = g, RowIndex = rowIndex + 1 }))
            {
                var group = p.Group;
                var row = worksheet.Rows[p.RowIndex].Cells;
                // The group key holds only the debtor number, so the name comes from the group's
                // first voucher.
                var debtor = group.First().Debtor;

                index = -1;
                row[++index].Value = debtor.Number;
                row[++index].Value = debtor.Name;
                if (hasCurrency)
                {
                    row[++index].Value = group.Key.Currency;
                }
                // Each voucher counts its Remainder when set, otherwise its full Amount.
                row[++index].Value = group.Sum(v => v.Remainder ?? v.Amount).ToAmountString();

                // Buckets by whole days since the due date, or the voucher date when no due date
                // is set; for example, a voucher due 45 days ago falls in bucket 2, the "30-59"
                // column, while anything due today or later falls in bucket 0.
                var sums = group.GroupBy(v =>
                    {
                        var dueDate = v.DateDue ?? v.Date;
                        var dateDiff = DateTime.Today - dueDate.Date;
                        if (dateDiff.TotalDays < 1)
                        {
                            return 0;
                        }
                        else if (dateDiff.TotalDays < 30)
                        {
                            return 1;
                        }
                        else if (dateDiff.TotalDays < 60)
                        {
                            return 2;
                        }
                        else if (dateDiff.TotalDays < 90)
                        {
                            return 3;
                        }
                        return 4;
                    })
                    .ToDictionary(v => v.Key, v => v.Sum(x => x.Remainder ?? x.Amount));

                // Buckets with no vouchers are absent from the dictionary, and keys 0 to 4 are
                // written in the same order as the header columns.
                row[++index].Value = sums.TryGet(0);
                row[++index].Value = sums.TryGet(1);
                row[++index].Value = sums.TryGet(2);
                row[++index].Value = sums.TryGet(3);
                row[++index].Value = sums.TryGet(4);
            }

            workbook.Save(stream);
        }
    }
}
