/*
 * Builds an Excel 2007 workbook that totals the income ledger transactions from the given
 * vouchers, then saves it to the stream. Transactions are grouped by calendar year and currency,
 * and each group becomes its own worksheet. Each sheet gets a bold header row, then one row per
 * account with twelve monthly totals and a yearly total of contra amounts.
 */
using Galsarix.Ics.Library;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    public class ExcelSalesReportFileWriter : IVoucherFileWriter
    {
        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            var workbook = new Infragistics.Documents.Excel.Workbook(Infragistics.Documents.Excel.WorkbookFormat.Excel2007);

            var transactions = vouchers
                .SelectMany(v => v.LedgerTransactions)
                .Where(l => l.LedgerType == LedgerType.Income);

            // Grouping on both year and currency keeps amounts in different currencies on separate
            // sheets, each named by its currency, a space and the year.
            var years = transactions.GroupBy(t => new { t.Date.Year, t.Currency });

            foreach (var year in years)
            {
                // If any transaction in the group has an account name, name and number columns are
                // written for every row on that sheet.
                var areAccountNamesSpecified = year
                    .Any(y => !y.AccountName.IsNullOrEmpty());

                var ws = workbook.Worksheets.Add(year.Key.Currency + " " + year.Key.Year);

                var headerCells = ws.Rows[0].Cells;

                // Header Row
                int i = -1;
                headerCells[++i].Value = Library.Translation.Translations.Account;
                if (areAccountNamesSpecified)
                    headerCells[++i].Value = Library.Translation.Translations.AccountNumber;

                for (int month = 1; month <= 12; month++)
                    headerCells[++i].Value = year.Key.Year + "-" + month.ToString("00");

                headerCells[++i].Value = Library.Translation.Translations.Sum + " " + year.Key.Year;

                // Here i holds the index of the last header column: 14 when the name column is
                // present, otherwise 13.
                for (var c = 0; c <= i; c++)
                {
                    headerCells[c].CellFormat.Font.Bold = Infragistics.Documents.Excel.ExcelDefaultableBoolean.True;
                    headerCells[c].CellFormat.BottomBorderColorInfo = new Infragistics.Documents.Excel.WorkbookColorInfo(System.Drawing.Color.Black);
                    headerCells[c].CellFormat.BottomBorderStyle = Infragistics.Documents.Excel.CellBorderLineStyle.Dotted;
                }

                // Account rows

                int r = 0;
                // Accounts that share a number but have different names get separate rows. Rows
                // start at index 1, below the header.
                foreach (var transactionsByAccount in year
                    .GroupBy(y => new { y.AccountNumber, y.AccountName })
                    .OrderBy(g => g.Key.AccountNumber))
                {
                    var cells = ws.Rows[++r].Cells;

                    int c = -1;
                    if (areAccountNamesSpecified)
                        cells[++c].Value = transactionsByAccount.Key.AccountName;

                    cells[++c].Value = transactionsByAccount.Key.AccountNumber;

                    // Each month cell sums the contra amounts of that account's transactions in
                    // that month. A month with no transactions gives 0.
                    for (int month = 1; month <= 12; month++)
                        cells[++c].Value = transactionsByAccount.Where(t => t.Date.Month == month)
                            .Sum(a => a.GetContraAmount());

                    cells[++c].Value = transactionsByAccount.Sum(a => a.GetContraAmount());
                }
            }

            // The workbook is written to the stream only after every sheet has been filled.
            workbook.Save(stream);
        }

    }
}
