/*
 * Writes payment vouchers to one Excel 2007 worksheet as separate batches, and rejects any voucher
 * that is not a payment. Payments are grouped by date plus the partial settlement and serial
 * number properties, and the batches are ordered by date. Each batch gets a large bold title with
 * its date and total, a blank row, a column heading row, its payment rows and then one blank row
 * before the next batch.
 */
using System;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Infragistics.Documents.Excel;
using System.IO;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats
{
    public class ExcelPaymentBatchesFileWriter : IVoucherFileWriter
    {
        public void Write(Stream stream, IEnumerable<IVoucher> payments)
        {
            var payments2 = payments.ToReadOnlyCollection();

            if (payments2.Any(p => p.VoucherType != VoucherType.Payment))
                throw new NotSupportedException("Only payments are supported");

            // This flag is computed across all payments, so every batch has the same columns.
            var hasKid = payments2.Any(p => !String.IsNullOrEmpty(p.Kid));

            var workbook = new Workbook(WorkbookFormat.Excel2007);
            var worksheet = workbook.Worksheets.Add(Translations.Payments);
            // Widths are in 1/256 of a character, so 11 * 256 is about 11 characters; six widths
            // are set whether or not the KID column exists.
            worksheet.Columns[0].Width = 11 * 256;
            worksheet.Columns[1].Width = 11 * 256;
            worksheet.Columns[2].Width = 20 * 256;
            worksheet.Columns[3].Width = 13 * 256;
            worksheet.Columns[4].Width = 13 * 256;
            worksheet.Columns[5].Width = 11 * 256;
            var n = 0;
            // Payments with the same date but different property values form separate batches with
            // identical date titles. OrderBy is stable, so those batches keep the order in which
            // their keys first appear.
            foreach (var batch in payments2.GroupBy(p => new { p.Date, PartialNumber = p.Properties.TryGet("OcrPartialSettlementNumber"), SerialNumber = p.Properties.TryGet("OcrSerialNumber") }).OrderBy(g => g.Key.Date))
            {
                var header = worksheet.Rows[n].Cells[0];
                // Amounts are negated, so payments of -100 and -50 give a title total of 150.
                header.Value = Translations.Batch + " " + batch.Key.Date.ToShortDateString() + ", " + batch.Sum(p => -p.Amount).ToAmountString();
                // Font height is in twips, so 280 is 14 points.
                header.CellFormat.Font.Height = 400 - 120;
                header.CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                // Skipping two rows leaves one blank row between the title and the headings.
                n += 2;
                var first = worksheet.Rows[n].Cells;
                var items = first;
                var fc = 0;
                items.SetValue(fc++, Translations.Invoice);
                items.SetValue(fc++, Translations.CustomerNumberShort);
                items.SetValue(fc++, Translations.Name);
                items.SetValue(fc++, Translations.AccountNumber);
                if (hasKid)
                    items.SetValue(fc++, Translations.KID);
                items.SetValue(fc++, Translations.Amount);
                foreach (var cell in items.Where(c => c != null))
                {
                    cell.CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                    cell.CellFormat.BottomBorderStyle = CellBorderLineStyle.Thin;
                }
                n++;
                foreach (var payment in batch)
                {
                    var cells = worksheet.Rows[n].Cells;
                    fc = 0;
                    cells.SetValue(fc++, payment.InvoiceNumber);
                    cells.SetValue(fc++, payment.Debtor?.Number);
                    cells.SetValue(fc++, payment.Debtor?.Name);
                    cells.SetValue(fc++, payment.BankAccountNumber);
                    if (hasKid)
                        cells.SetValue(fc++, payment.Kid);
                    cells[fc].CellFormat.Alignment = HorizontalCellAlignment.Right;
                    // The amount is negated to match the sign used in the batch total.
                    cells.SetValue(fc++, -payment.Amount);
                    n++;
                }
                n++;
            }

            workbook.Save(stream);
        }
    }
}
