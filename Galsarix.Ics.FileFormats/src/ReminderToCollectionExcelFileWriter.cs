/*
 * Exports one debtor's vouchers to an Excel 2007 workbook with three sheets. The claims sheet
 * lists the vouchers sorted by date and then text, followed by a bold total row. The creditor
 * sheet is filled from the Creditor property and the debtor sheet from the first voucher's debtor.
 * WriteAddress appends address rows to both details sheets after the last row each one used.
 * Validation runs before anything is written, and the workbook is saved into the caller's stream
 * only at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats
{
    public class ReminderToCollectionExcelFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Must be assigned before Write; a null value throws after the voucher checks pass.
        /// </summary>
        public ICreditor Creditor { get; set; }

        public void Write(System.IO.Stream stream, IEnumerable<IVoucher> vouchers)
        {
            if (vouchers == null) throw new ArgumentNullException("vouchers");

            // validate input
            if (vouchers.GroupBy(inv => inv.Debtor.Number + inv.Debtor.Name).Count() > 1)
                throw new NotSupportedException("This invoice file only supports writing invoices for one debtor at a time");

            // Vouchers with no currency are ignored here, so "NOK" mixed with blank currencies is
            // accepted.
            if (vouchers.Where(inv => !String.IsNullOrEmpty(inv.Currency)).GroupBy(inv => inv.Currency).Count() > 1)
                throw new NotSupportedException("This invoice file does not support invoices with different currencies");

            // The debtor is then taken from the first voucher, so an empty voucher list fails at
            // First.
            if (Creditor == null) throw new Exception("Creditor must be set");

            // get debtor
            var debtor = vouchers.First().Debtor;

            var workbook = new Workbook(WorkbookFormat.Excel2007);

            // claims
            Worksheet sheet = workbook.Worksheets.Add(Translations.Claims);

            // set column widths
            sheet.Columns[0].Width = sheet.Columns[1].Width = 3072;
            // Column widths are in 1/256 of a character, so 3072 is 12 characters and 7680 is 30.
            sheet.Columns[2].Width = 7680;

            // headers
            var cells = sheet.Rows[0].Cells;
            // ci is post-incremented, so it always points at the next free column, and the seven
            // headers fill columns 0–6.
            var ci = 0;
            cells.SetValue(ci++, Translations.Date);
            cells.SetValue(ci++, Translations.DueDate);
            cells.SetValue(ci++, Translations.Name);
            cells.SetValue(ci++, Translations.Number);
            cells.SetValue(ci++, Translations.Net);
            cells.SetValue(ci++, Translations.Vat);
            cells.SetValue(ci++, Translations.Gross);
            // Bold text and a thin bottom border are applied to each cell of the header row.
            cells.Select(c => c.CellFormat).ToList().ForEach(c =>
            {
                c.Font.Bold = ExcelDefaultableBoolean.True;
                c.BottomBorderStyle = CellBorderLineStyle.Thin;
            });

            // data
            var ri = 1;
            foreach (var inv in vouchers.OrderBy(inv => inv.Date).ThenBy(inv => inv.Text))
            {
                cells = sheet.Rows[ri].Cells;
                ci = 0;
                cells.SetValue(ci++, inv.Date.ToShortDateString());
                cells.SetValue(ci++, inv.DateDue.ToShortDateString());
                cells.SetValue(ci++, inv.Text);
                // The cast makes the voucher's Number member from INumberedFormatted accessible.
                cells.SetValue(ci++, ((INumberedFormatted)inv).Number);
                cells.SetValue(ci++, inv.NetAmount.ToAmountString());
                // ci has already moved past the amount, so ci - 1 addresses the cell just written.
                cells[ci - 1].CellFormat.Alignment = HorizontalCellAlignment.Right;
                cells.SetValue(ci++, inv.VatAmount.ToAmountString());
                cells[ci - 1].CellFormat.Alignment = HorizontalCellAlignment.Right;
                cells.SetValue(ci++, inv.Amount.ToAmountString());
                cells[ci - 1].CellFormat.Alignment = HorizontalCellAlignment.Right;
                ri++;
            }

            // add sum line
            cells = sheet.Rows[ri].Cells;
            // All seven columns are styled with empty values first, so the double border spans the
            // whole row even where only label and total are written.
            for (int i = 0; i <= 6; i++)
            {
                var c = cells[i];
                c.Value = "";
                c.CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                c.CellFormat.BottomBorderStyle = CellBorderLineStyle.Double;
                c.CellFormat.TopBorderStyle = CellBorderLineStyle.Thin;
            }
            cells.SetValue(0, Translations.Sum);
            // Only gross Amount is totalled; net and VAT columns stay blank. Amounts of 100 and
            // 250 give 350.
            cells.SetValue(6, vouchers.Sum(inv => inv.Amount).ToAmountString());
            cells[6].CellFormat.Alignment = HorizontalCellAlignment.Right;

            // creditor sheet
            sheet = workbook.Worksheets.Add(Translations.Creditor);
            {
                // 6400 is 25 characters and 15360 is 60 characters in 1/256-character units.
                sheet.Columns[0].Width = 6400;
                sheet.Columns[1].Width = 15360;
                sheet.Columns[0].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;

                // r holds the last row written, and optional details take a row only when their
                // value is non-empty.
                var r = 0;
                sheet.Rows[r].Cells.SetValue(0, Translations.Creditor);
                sheet.Rows[r].Cells.SetValue(1, Creditor.Name);
                if (!String.IsNullOrEmpty(Creditor.OrganisationNumber))
                {
                    r++;
                    sheet.Rows[r].Cells.SetValue(0, Translations.OrganisationNumber);
                    sheet.Rows[r].Cells.SetValue(1, Creditor.OrganisationNumber);
                }
                if (!String.IsNullOrEmpty(Creditor.Email))
                {
                    r++;
                    sheet.Rows[r].Cells.SetValue(0, Translations.Email);
                    sheet.Rows[r].Cells.SetValue(1, Creditor.Email);
                }
                // WriteAddress increments before each row it writes, so this extra step leaves one
                // blank row between creditor details and address. The debtor sheet skips it, so
                // its address follows directly.
                r++;
                WriteAddress(sheet, Creditor.Address, r);
            }

            // debtor info
            sheet = workbook.Worksheets.Add(Translations.Debtor);
            {
                sheet.Columns[0].Width = 6400;
                sheet.Columns[1].Width = 15360;
                sheet.Columns[0].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;

                var r = 0;
                sheet.Rows[r].Cells.SetValue(0, Translations.Debtor);
                sheet.Rows[r].Cells.SetValue(1, debtor.Name);

                r++;
                sheet.Rows[r].Cells.SetValue(0, Translations.CustomerNumber);
                sheet.Rows[r].Cells.SetValue(1, debtor.Number);

                if (!String.IsNullOrEmpty(debtor.Email))
                {
                    r++;
                    sheet.Rows[r].Cells.SetValue(0, Translations.Email);
                    sheet.Rows[r].Cells.SetValue(1, debtor.Email);
                }
                if (!String.IsNullOrEmpty(debtor.CellPhone))
                {
                    r++;
                    sheet.Rows[r].Cells.SetValue(0, Translations.Cellphone);
                    sheet.Rows[r].Cells.SetValue(1, debtor.CellPhone);
                }
                if (!String.IsNullOrEmpty(debtor.Phone))
                {
                    r++;
                    sheet.Rows[r].Cells.SetValue(0, Translations.Phone);
                    sheet.Rows[r].Cells.SetValue(1, debtor.Phone);
                }

                WriteAddress(sheet, debtor.Address, r);
            }

            // save
            workbook.Save(stream);
        }

		/// <summary>
		/// r is the last row already used; each written line first increments it. The updated value
		/// is not returned, so callers cannot append after the address.
		/// </summary>
		protected static void WriteAddress(Worksheet ws, IAddress address, int r)
		{
			// Both lines go into one wrapped cell; trimming drops the newline when either line is
			// empty, and the row is skipped when both are.
			var addr = address.Address1 + Environment.NewLine + address.Address2;
			addr = addr.Trim();
			if (!string.IsNullOrEmpty(addr)){
				r++;
				ws.Rows[r].Cells.SetValue(0, Translations.Address);

				// Top alignment keeps the label level with the first line of a two-line address.
				ws.Rows[r].Cells[0].CellFormat.VerticalAlignment = VerticalCellAlignment.Top;

				ws.Rows[r].Cells.SetValue(1, addr);
				ws.Rows[r].Cells[1].CellFormat.WrapText = ExcelDefaultableBoolean.True;
			}
			if (!string.IsNullOrEmpty(address.ZipCode)){
				r++;
				ws.Rows[r].Cells.SetValue(0, Translations.PostalCode);
				ws.Rows[r].Cells.SetValue(1, address.ZipCode);
			}
			if (!string.IsNullOrEmpty(address.City)){
				r++;
				ws.Rows[r].Cells.SetValue(0, Translations.PostalCity);
				ws.Rows[r].Cells.SetValue(1, address.City);
			}
		}
    }
}
