/*
 * Reads open entries from the first worksheet of an Excel workbook, skips the header row and
 * yields one voucher for each row that has an invoice number. Column 0 holds the debtor number and
 * name, 1 the invoice number, 2 the due date and 3 the voucher date (both as yyyyMMdd), 4 the
 * amount and 5 the remainder.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class MovexOpenEntriesExcelFileReader
        : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // Because this is an iterator, the empty-stream check and the workbook load happen
            // only on enumeration; an empty stream yields no vouchers instead of failing to load.
            if (stream.Length == 0)
            {
                yield break;
            }
            var wb = Workbook.Load(stream);
            var sheet = wb.Worksheets[0];

            foreach (var dataRow in sheet.Rows.Skip(1))
            {
                string invoiceNumberFormatted = dataRow.Cells.GetValue(1);
                if (!string.IsNullOrEmpty(invoiceNumberFormatted))
                {
                    // The text before the first space is the debtor number, and the rest, with its
                    // spaces kept, is the name: "42 Main Office" gives number 42 and name Main
                    // Office.
                    var debtorNameAndNumber = dataRow.Cells.GetValue(0);
                    var debtorNumber = debtorNameAndNumber.Split(' ').First();
                    var debtorName = string.Join(" ", debtorNameAndNumber.Split(' ').Skip(1));

                    yield return new Voucher
                    {
                        Debtor = new Debtor
                        {
                            Number = debtorNumber,
                            Name = debtorName
                        },
                        NumberFormatted = invoiceNumberFormatted,
                        Date = dataRow.Cells.GetValue(3).ParseDateExact("yyyyMMdd"),
                        DateDue = dataRow.Cells.GetValue(2).ParseDateExact("yyyyMMdd"),
                        Amount = dataRow.Cells.GetDecimal(4),
                        Remainder = dataRow.Cells.GetDecimal(5)
                    };
                }
            }
        }
    }
}
