/*
 * Reads an open-entries report from the first visible worksheet. A row with a debtor number starts
 * a new debtor, and later rows that carry a voucher number become vouchers owned by that debtor.
 * Scanning starts at row index 10 and stops at the first row with neither a debtor number nor a
 * remainder value. Vouchers are yielded lazily as rows are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats
{
    [Obsolete]
    [FileFormatType(FileFormatType.Excel)]
    public class SydeRiaExcelOpenEntriesFileReader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var wb = Workbook.Load(stream);

            var worksheet = wb.GetFirstVisibleWorkSheet();

            const int debtorNoIndex = 0;
            const int debtorNameIndex = 1;
            // The due date shares column 1 with the debtor name: debtor rows read that column as a
            // name, voucher rows as a date.
            const int dueDateIndex = 1;
            const int voucherDateIndex = 2;
            const int voucherNoIndex = 3;
            const int debtorAddressIndex = 4;
            const int amountIndex = 5;
            const int remainderIndex = 7;
            const int textIndex = 9;

            // Voucher rows that appear before any debtor row are attached to this empty debtor.
            Debtor debtor = new Debtor();
            // Zero-based, so index 10 is the eleventh row of the sheet.
            var rowIndex = 10;
            var row = worksheet.Rows[rowIndex];
            while (!string.IsNullOrEmpty(row.GetValue(debtorNoIndex)) || !string.IsNullOrEmpty(row.Cells.GetValue(remainderIndex)))
            {
                var cells = row.Cells;
                if (!string.IsNullOrEmpty(cells.GetValue(debtorNoIndex)))
                {
                    // The first space-separated part becomes the zip code and the rest the city:
                    // "0150 OSLO SENTRUM" gives zip "0150" and city "OSLO SENTRUM".
                    var addressParts = cells.GetValue(debtorAddressIndex).Split(' ');

                    debtor = new Debtor
                    {
                        Number = cells.GetValue(debtorNoIndex),
                        Name = cells.GetValue(debtorNameIndex),
                        Address = new Address
                        {
                            ZipCode = addressParts.First(),
                            City = string.Join(" ", addressParts.Skip(1))
                        }
                    };
                }
                else if (!string.IsNullOrEmpty(cells.GetValue(voucherNoIndex)))
                {
                    // All vouchers under one debtor row share the same Debtor instance. Rows with
                    // a remainder but no voucher number are passed over.
                    var voucher = new Voucher
                    {
                        Debtor = debtor,
                        DateDue = cells.GetDate(dueDateIndex),
                        Date = cells.GetDate(voucherDateIndex),
                        NumberFormatted = cells.GetValue(voucherNoIndex),
                        Amount = cells.GetDecimal(amountIndex),
                        Remainder = cells.GetDecimal(remainderIndex),
                        Text = cells.GetValue(textIndex)
                    };

                    yield return voucher;
                }

                row = worksheet.Rows[++rowIndex];
            }
        }
    }
}
