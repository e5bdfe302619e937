/*
 * Exports payment vouchers to an Excel 2007 worksheet and saves the workbook to the stream. The
 * output is a header row, then one row per voucher at its enumeration position plus one. Every row
 * carries the fixed type SA, the configured AccountNumber, the negated voucher amount, VAT type T9
 * and a VAT amount of "0". A non-payment voucher or a missing debtor throws before Save, so
 * nothing is written.
 */
using System;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats.Sage
{
    public class SagePaymentFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Written into the Nom Code column of every row.
        /// </summary>
        public String AccountNumber { get; set; }
        /// <summary>
        /// Written as the invoice number for vouchers that have none of their own.
        /// </summary>
        public String DefaultInvoiceNumber { get; set; }

        public void Write(Stream stream, System.Collections.Generic.IEnumerable<IVoucher> vouchers)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (vouchers == null) throw new ArgumentNullException(nameof(vouchers));

            var workbook = new Workbook(WorkbookFormat.Excel2007);
            var worksheet = workbook.Worksheets.Add(Translations.Payments);

            var rowProperties = worksheet.Rows[0].Cells;
            var p = -1;
            rowProperties[++p].Value = "Receipt No";
            rowProperties[++p].Value = "Account ID";
            rowProperties[++p].Value = "Nom Code";
            rowProperties[++p].Value = "InvoiceDate";
            rowProperties[++p].Value = "InvoiceNumber";
            rowProperties[++p].Value = "ContactName";
            rowProperties[++p].Value = "Amount";
            rowProperties[++p].Value = "VAT Types";
            rowProperties[++p].Value = "VAT Amount";

            // The row index is the zero-based enumeration position plus one, so the first voucher
            // lands in row 1, below the header in row 0.
            foreach (var voucherRow in vouchers.Select((v, index) => new {Voucher = v, RowIndex = index + 1}))
            {
                var voucher = voucherRow.Voucher;
                if (voucher.VoucherType != VoucherType.Payment)
                    throw new Exception("Only payments are supported");
                if (voucher.Debtor == null)
                    throw new Exception("Debtor must be specified");

                var r = worksheet.Rows[voucherRow.RowIndex].Cells;
                var c = -1;
                r[++c].Value = "SA";
                r[++c].Value = voucher.Debtor.Number;
                r[++c].Value = AccountNumber;
                r[++c].Value = voucher.Date;
                // The format applies to the date cell just written, because c is not advanced
                // here.
                r[c].CellFormat.FormatString = "dd-MM-yyyy";
                r[++c].Value = voucher.InvoiceNumber.GetValueOrDefault(DefaultInvoiceNumber);
                r[++c].Value = voucher.Debtor.Name;
                // The sign is flipped, so a payment of 250 is written as -250.
                r[++c].Value = -voucher.Amount;
                r[++c].Value = "T9";
                // The VAT amount is written as the text "0", not as a number.
                r[++c].Value = "0";
            }
            workbook.Save(stream);
        }
    }
}
