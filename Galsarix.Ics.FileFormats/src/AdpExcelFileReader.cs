/*
 * Reads invoices from the first worksheet of an Excel workbook, one row per voucher, and stops at
 * the first row whose column 6 (the invoice number) is empty. Columns map to debtor number (0),
 * name (1), Address2 (2), Address1 (3), zip (4), city (5), dates (7, 8) and amount (9). Vouchers
 * are yielded lazily, so the stream is only read when the result is enumerated.
 */
using Infragistics.Documents.Excel;
using System;
using System.Collections.Generic;
using System.IO;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class AdpExcelFileReader : IInvoiceFileReader
    {

        #region IInvoiceFileReader Members

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // An empty stream yields no vouchers instead of failing in Workbook.Load.
            if (stream.Length == 0)
                yield break;

            var fil = Workbook.Load(stream);
            int row = -1;

            var ct = fil.Worksheets[0];
            string nr;
            // row starts at -1, so the pre-increment reads row 0 first.
            while (!String.IsNullOrEmpty(nr = ct.Rows[++row].Cells.GetValue(6)))
            {
                var rad = ct.Rows[row].Cells;
                // Row 0 is treated as a header and skipped only when its number cell starts with
                // "Fakt". Otherwise row 0 is a normal invoice.
                if (row > 0 || !nr.StartsWith("Fakt"))
                    yield return new Voucher
                    {
                        NumberFormatted = nr,
                        Date = rad.GetDate(7),
                        DateDue = rad.GetDate(8),
                        Amount = ToDecimal(rad.GetValue(9)),
                        Debtor = new Debtor
                        {
                            Number = rad.GetValue(0),
                            Name = rad.GetValue(1),
                            Address = new Address
                            {
                                Address1 = rad.GetValue(3),
                                Address2 = rad.GetValue(2),
                                ZipCode = rad.GetValue(4),
                                City = rad.GetValue(5)
                            }
                        }
                    };
            }
        }

        #endregion

        /// <summary>
        /// First converts with the current culture. If that fails, it converts the trimmed text
        /// with nb-NO, where a comma is the decimal separator. If both fail, it writes the value to
        /// the console and rethrows the second error.
        /// </summary>
        private decimal ToDecimal(object value)
        {
            try
            {
                //If number is "0000.03" the decimal.Parse(value.ToString()) won't work...
                return Convert.ToDecimal(value);
            }
            catch
            {
                try
                {
                    return Convert.ToDecimal(value.ToString().Trim(), _norwegian);
                }
                catch
                {
                    Console.WriteLine("Verdien '{0}' er ikke et gyldig beløp", value);
                    throw;
                }
            }
        }

        private readonly System.Globalization.CultureInfo _norwegian = System.Globalization.CultureInfo.GetCultureInfo("nb-NO");
    }
}
