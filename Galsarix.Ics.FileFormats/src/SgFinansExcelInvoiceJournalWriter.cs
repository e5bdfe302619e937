/*
 * Builds a paged Excel invoice journal for one creditor and saves it to the given stream. Vouchers
 * marked as cash invoices or flagged by GetNoMonitoring are dropped, and the rest are cut into
 * pages of 52 rows. Each page gets a title, the creditor and period, a bold heading row with
 * borders, one row per voucher, a totals row for that page, and a footer with the production time
 * and page number. All pages go on one worksheet at fixed 60-row offsets, so the row constants
 * below must agree with each other. CreditorName must be set before Write is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.SgFinans;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Infragistics.Documents.Excel;
using Unity;

namespace Galsarix.Ics.FileFormats
{
    public class SgFinansExcelInvoiceJournalWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Shown in the header and footer of every page; Write throws if it is null or empty.
        /// </summary>
        public string CreditorName
        {
            get;
            set;
        }
        
        /// <summary>
        /// The whole workbook is built in memory and written to the stream only by the final Save,
        /// so if any earlier step throws, nothing reaches the stream.
        /// </summary>
        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            if (vouchers == null)
            {
                throw new ArgumentNullException("vouchers");
            }
            
            if (string.IsNullOrEmpty(CreditorName))
            {
                throw new Exception("CreditorName must be specified");
            }

            // CashInvoice != true keeps vouchers whose flag is null as well as false. The filtered
            // list is materialised because it is enumerated again for chunking and for the Min and
            // Max dates. If it ends up empty, no pages are produced and an empty worksheet is
            // saved.
            IReadOnlyCollection<IVoucher> invoices = vouchers.Where(i => i.CashInvoice != true && !VoucherExtensions.GetNoMonitoring(i)).ToReadOnlyCollection();

            Workbook invoiceJournalWorkbook = new Workbook(WorkbookFormat.Excel2007MacroEnabled);
            // Font heights here are in twentieths of a point: 180 is 9 pt, and the title's 320 is
            // 16 pt.
            invoiceJournalWorkbook.Styles.NormalStyle.StyleFormat.Font.Height = 180;
            Worksheet invoiceJournalWorksheet = invoiceJournalWorkbook.Worksheets.Add(Library.Translation.Translations.Invoices);
            // Gives each row 40 twips of space above the 180-twip font, which is 11 pt in all.
            invoiceJournalWorksheet.DefaultRowHeight = invoiceJournalWorkbook.Styles.NormalStyle.StyleFormat.Font.Height + 40;
            invoiceJournalWorksheet.PrintOptions.LeftMargin = invoiceJournalWorksheet.PrintOptions.RightMargin = invoiceJournalWorksheet.PrintOptions.TopMargin = invoiceJournalWorksheet.PrintOptions.BottomMargin = 0.7;
            invoiceJournalWorksheet.PrintOptions.HeaderMargin = invoiceJournalWorksheet.PrintOptions.FooterMargin = 0;

            // Widths are in 1/256 of a character: 2304 is 9 characters, 8192 is 32 and 2560 is 10,
            // in the order customer, name, invoice, date, due, net, VAT, gross.
            invoiceJournalWorksheet.Columns[0].Width = 2304;
            invoiceJournalWorksheet.Columns[1].Width = 8192;
            invoiceJournalWorksheet.Columns[2].Width = 2304;
            invoiceJournalWorksheet.Columns[3].Width = 2560;
            invoiceJournalWorksheet.Columns[4].Width = 2560;
            invoiceJournalWorksheet.Columns[5].Width = 2560;
            invoiceJournalWorksheet.Columns[6].Width = 2560;
            invoiceJournalWorksheet.Columns[7].Width = 2560;

            // With 110 vouchers this gives three chunks of 52, 52 and 6, and totalPageCount is 3.
            ChunkEnumerable<IVoucher>[] chunks = invoices.Chunk(52).ToArray();
            int totalPageCount = chunks.Length;
            foreach (var chunk in chunks)
            {
                // Each page takes exactly 60 rows: the title at +0, creditor at +2, period at +3,
                // headings at +5, vouchers at +6 to +57, totals at +58 and footer at +59. A chunk
                // with ChunkIndex 1 therefore starts at row 60.
                int pageOffset = (int)chunk.ChunkIndex * 60;

                var titleCell = invoiceJournalWorksheet.Rows[pageOffset].Cells[0];
                titleCell.Value = Library.Translation.Translations.InvoiceJournal;
                titleCell.CellFormat.Font.Height = 320;
                titleCell.CellFormat.Font.Bold = ExcelDefaultableBoolean.True;

                invoiceJournalWorksheet.Rows[pageOffset + 2].Cells[0].Value = Library.Translation.Translations.Creditor + ":";
                invoiceJournalWorksheet.Rows[pageOffset + 2].Cells[1].Value = CreditorName;

                invoiceJournalWorksheet.Rows[pageOffset + 3].Cells[0].Value = Library.Translation.Translations.Period + ":";
                // The period comes from all invoices, not just this chunk, so every page shows the
                // same range. It runs from the first day of the earliest voucher's month to the
                // last day of the latest voucher's month, found by adding a month to the first of
                // that month and going back one day.
                var firstDate = invoices.Min(v => v.Date);
                var firstDateOfMonth = new DateTime(firstDate.Year, firstDate.Month, 1);
                var lastDate = invoices.Max(v => v.Date);
                var lastDateOfMonth = new DateTime(lastDate.Year, lastDate.Month, 1).AddMonths(1).AddDays(-1);
                invoiceJournalWorksheet.Rows[pageOffset + 3].Cells[1].Value = firstDateOfMonth.ToShortDateString() + " – " + lastDateOfMonth.ToShortDateString();
                var columns = invoiceJournalWorksheet.Rows[pageOffset + 5].Cells;
                // Pre-increment from -1 leaves columnIndex at 7 after the eight headings. The
                // heading, totals and footer loops all use it as the last column, so adding a
                // column here widens their formatting too.
                int columnIndex = -1;
                columns[++columnIndex].Value = Library.Translation.Translations.Customer;
                columns[++columnIndex].Value = Library.Translation.Translations.Name;
                columns[++columnIndex].Value = Library.Translation.Translations.Invoice;
                columns[++columnIndex].Value = Library.Translation.Translations.Date;
                columns[++columnIndex].Value = Library.Translation.Translations.Due;
                WorksheetCell netCell = columns[++columnIndex];
                netCell.Value = Library.Translation.Translations.Net;
                netCell.CellFormat.Alignment = HorizontalCellAlignment.Right;
                WorksheetCell vatCell = columns[++columnIndex];
                vatCell.Value = Library.Translation.Translations.Vat;
                vatCell.CellFormat.Alignment = HorizontalCellAlignment.Right;
                WorksheetCell grossCell = columns[++columnIndex];
                grossCell.Value = Library.Translation.Translations.Gross;
                grossCell.CellFormat.Alignment = HorizontalCellAlignment.Right;
                for (int cursor = 0; cursor <= columnIndex; cursor++)
                {
                    columns[cursor].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                    columns[cursor].CellFormat.BottomBorderColorInfo = Color.Black;
                    columns[cursor].CellFormat.BottomBorderStyle = Infragistics.Documents.Excel.CellBorderLineStyle.Default;
                    columns[cursor].CellFormat.TopBorderColorInfo = Color.Black;
                    columns[cursor].CellFormat.TopBorderStyle = Infragistics.Documents.Excel.CellBorderLineStyle.Default;
                }
                
                // The row index is pageOffset + position in chunk + 6, so the first voucher of the
                // page at offset 60 lands on row 66.
                foreach (var info in chunk.Select((p, index) => new { Voucher = p, RowIndex = pageOffset + index + 6 }))
                {
                    var voucher = info.Voucher;
                    var cells = invoiceJournalWorksheet.Rows[info.RowIndex].Cells;
                    int outputRecordCursor = -1;
                    cells[++outputRecordCursor].Value = voucher.Debtor.Number;
                    cells[++outputRecordCursor].Value = voucher.Debtor.Name;
                    cells[++outputRecordCursor].Value = voucher.NumberFormatted;
                    cells[++outputRecordCursor].Value = voucher.Date;
                    cells[++outputRecordCursor].Value = voucher.DateDue;
                    WorksheetCell cell = cells[++outputRecordCursor];
                    // Amounts are written as formatted strings from ToAmountString, not as
                    // numbers, so Excel holds them as right-aligned text.
                    cell.Value = voucher.NetAmount.ToAmountString();
                    cell.CellFormat.Alignment = HorizontalCellAlignment.Right;
                    cell = cells[++outputRecordCursor];
                    cell.Value = voucher.VatAmount.ToAmountString();
                    cell.CellFormat.Alignment = HorizontalCellAlignment.Right;
                    cell = cells[++outputRecordCursor];
                    cell.Value = voucher.Amount.ToAmountString();
                    cell.CellFormat.Alignment = HorizontalCellAlignment.Right;
                }

                // The totals row sits at offset + 58 whatever the chunk size, so a short last page
                // keeps blank rows between its vouchers and its totals.
                int summaryRow = pageOffset + 52 + 6;
                var summaryCells = invoiceJournalWorksheet.Rows[summaryRow].Cells;
                for (int cursor = 0; cursor <= columnIndex; cursor++)
                {
                    summaryCells[cursor].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                    summaryCells[cursor].CellFormat.TopBorderColorInfo = Color.Black;
                    summaryCells[cursor].CellFormat.TopBorderStyle = Infragistics.Documents.Excel.CellBorderLineStyle.Default;
                }

                summaryCells[0].Value = Library.Translation.Translations.Sum + ":";
                // Sums cover only this chunk's vouchers, so each page shows its own totals and no
                // grand total is written.
                summaryCells[5].Value = chunk.Sum(p => p.NetAmount).ToAmountString();
                summaryCells[6].Value = chunk.Sum(p => p.VatAmount).ToAmountString();
                summaryCells[7].Value = chunk.Sum(p => p.Amount).ToAmountString();

                int statusRow = summaryRow + 1;
                var footerCells = invoiceJournalWorksheet.Rows[statusRow].Cells;
                for (int i = 0; i <= columnIndex; i++)
                {
                    footerCells[i].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                }

                // DateTime.Now is read once per page and formatted with the current culture.
                footerCells[0].Value = Library.Translation.Translations.Produced + " " + DateTime.Now;
                footerCells[2].Value = CreditorName;
                // ChunkNumber gives X and the total chunk count gives Y.
                footerCells[6].Value = Library.Translation.Translations.PageXofY.FormatString(chunk.ChunkNumber, totalPageCount);
            }

            // The stream comes from the caller and is not disposed here.
            invoiceJournalWorkbook.Save(stream);
        }
    }
}
