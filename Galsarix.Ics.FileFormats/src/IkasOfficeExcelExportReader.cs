/*
 * Reads an older Excel balance export from the first worksheet into vouchers. The sheet is scanned
 * for currency sections. A row with "Valuta:" in column 2 gives the currency in column 4. The scan
 * then moves on to the "Kundenr" header row, and each row after it becomes one voucher until
 * column 1 is empty or reads "Totalt (" followed by the currency and ")". All vouchers are
 * collected in a list and returned together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats
{
    [Obsolete("The export has been changed, use DalnetecOfficeExcelExportReader")]
    [FileFormatType(FileFormatType.Excel)]
    public class IkasOfficeExcelExportReader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var workbook = Workbook.Load(stream);
            var rows = workbook.Worksheets[0].Rows;

            List<IVoucher> invoices = new List<IVoucher>();
            // Rows are scanned up to index 65536. Both inner loops test the same cap before
            // touching a row, and the outer loop stops once the cap is reached.
            for (int i = 0; i < 65536; i++)
            {
                try
                {
                    var row = rows[i];

                    if (row.GetValue(2) == "Valuta:")
                    {
                        var currency = row.GetValue(4);
                        do
                        {
                            // Move to next row
                            if (++i >= 65536)
                                break;
                        } while (rows[i].GetValue(1) != "Kundenr");

                        if (i >= 65536)
                            break;

                        // When this loop ends, i rests on the empty or total row, so the outer
                        // increment steps past that row and does not read it as a new section.
                        while (++i < 65536 && !rows[i].GetValue(1).IsNullOrEmpty() && rows[i].GetValue(1) != "Totalt (" + currency + ")")
                        {
                            row = rows[i];

                            var type = row.GetValue(6);
                            VoucherType v = VoucherType.Other;

                            // Any text in column 6 other than these three words leaves the voucher
                            // as Other.
                            switch (type)
                            {
                                case "Betaling":
                                    v = VoucherType.Payment;
                                    break;
                                case "Faktura":
                                    v = VoucherType.Invoice;
                                    break;
                                case "Kreditnota":
                                    v = VoucherType.Credit;
                                    break;
                            }

                            string debtorNumber = row.GetValue(1);

                            var date = row.Cells.GetDate(8);
                            // Payments get a built number: debtor 1001 gives "B-1001-" followed by
                            // the column 8 date as yyyyMMdd. Other types take their number from
                            // column 5.
                            var numberFormatted = v == VoucherType.Payment
                                ? $"B-{debtorNumber}-{date.ToString("yyyyMMdd")}"
                                : row.Cells.GetValue(5);

                            invoices.Add(new Voucher
                            {
                                VoucherType = v,
                                NumberFormatted = numberFormatted,
                                Date = date,
                                DateDue = row.Cells.GetDateNullable(10),
                                Amount = row.Cells.GetDecimal(11),
                                Remainder = row.Cells.GetDecimal(14),
                                Currency = currency,
                                Debtor = new Debtor()
                                {
                                    Name = row.GetValue(3),
                                    Number = debtorNumber
                                }
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to read at line " + (i + 1), ex);
                }
            }
            return invoices;
        }
    }
}
