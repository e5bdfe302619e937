/*
 * Reads debtor vouchers from the first worksheet of an Excel export into a list. The sheet is
 * split into customer blocks: GoToCustomer moves past a Kundekonto marker row to the customer's
 * header row, whose first and seventh cells give debtor number and name, and item rows follow
 * until the next Kundekonto row. Each item is linked to a matching debtor from Debtors or to a new
 * debtor built from the header. Any failure during the scan is rethrown with the 1-based row
 * number.
 */
namespace Galsarix.Ics.FileFormats
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Contracts;
    using Infragistics.Documents.Excel;
    using Library;
    using Excel = Infragistics.Documents.Excel;

    [FileFormatType(FileFormatType.Excel)]
    public class CaterExcelInvoiceFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Known debtors, matched by number; set before Read so items link to existing debtors.
        /// </summary>
        public IDebtor[] Debtors { get; set; }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            Workbook book = Excel.Workbook.Load(stream);
            if (book.Worksheets.Count == 0)
                throw new Exception("No work sheets");

            Worksheet ws = book.Worksheets[0];
            int rowIndex = 0;
            int rowCount = ws.Rows.Count();

            var result = new List<IVoucher>();
            
            try
            {
                // The inner loop stops on the next Kundekonto row without consuming it, so
                // GoToCustomer resumes from that row.
                while (rowIndex < rowCount && GoToCustomer(ws, ref rowIndex))
                {
                    string inspectionDate;
                    string debtorNumber = ws.Rows[rowIndex].Cells.GetValue(0);
                    string debtorName = ws.Rows[rowIndex].Cells.GetValue(6);
                    rowIndex += 2; // skip column titles

                    while (rowIndex < rowCount && (inspectionDate = ws.Rows[rowIndex].Cells.GetValue(0)) != "Kundekonto")
                    {
                        string debtVoucherNo = ws.Rows[rowIndex].Cells.GetValue(2);
                        // Rows with an empty date or voucher number, and repeated Dato header
                        // rows, are skipped.
                        if (!string.IsNullOrEmpty(inspectionDate) && !string.IsNullOrEmpty(debtVoucherNo) && inspectionDate != "Dato")
                        {
                            var cells = ws.Rows[rowIndex].Cells;
                            var invoice = new Voucher
                            {
                                Date = cells.GetDate(0),
                                NumberFormatted = debtVoucherNo,
                                InvoiceNumber = cells.GetValue(7),
                                Text = cells.GetValue(11),
                                Amount = cells.GetDecimal(16),
                                Remainder = cells.GetDecimal(19),
                                DateDue = cells.GetDateNullable(23)
                            };

                            // If no debtor with the same number is found in Debtors, a new debtor
                            // is built from the header number and name with an empty address.
                            invoice.Debtor = Debtors.TryGet(debtors => debtors.SingleOrDefault(d => d.Number.EqualText(debtorNumber)))?.AsDebtor() ?? new Debtor
                            {
                                    Number = debtorNumber,
                                    Name = debtorName,
                                    Address = new Address()
                                }.AsDebtor();

                            invoice.Currency = cells.GetValue(14);
                            result.Add(invoice);
                        }

                        rowIndex++;
                    }
                }
            }
            catch (Exception ex)
            {
                // rowIndex is zero-based, so a failure at index 9 is reported as row 10.
                throw new Exception("Failed to read row " + (rowIndex + 1), ex);
            }

            return result;
        }

        /// <summary>
        /// Returns true with rowIndex on the row after the last of consecutive Kundekonto rows, so
        /// markers at 5 and 6 leave rowIndex at 7; returns false at the end of the sheet.
        /// </summary>
        private bool GoToCustomer(Worksheet ws, ref int rowIndex)
        {
            WorksheetRowCollection rows = ws.Rows;
            int rowCount = rows.Count();

            while (rowIndex < rowCount)
            {
                WorksheetCellCollection cells = rows[rowIndex].Cells;

                if (cells.GetValue(0) == "Kundekonto")
                {
                    if ((rowIndex + 1 >= rowCount) || (rows[rowIndex + 1].Cells.GetValue(0) != "Kundekonto"))
                    {
                        rowIndex++;
                        return true;
                    }
                }

                rowIndex++;
            }

            return false;
        }

    }
}
