/*
 * Writes payment vouchers as a flat Excel 2007 table, with one heading row followed by one row per
 * payment in input order. Optional columns appear only when some payment has data for them. Any
 * property key that has a non-blank value on some payment adds an extra column at the end.
 * Payments flagged as coming from an OCR file are shaded light gray.
 */
using System;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Infragistics.Documents.Excel;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace Galsarix.Ics.FileFormats
{
    public class ExcelPaymentFileWriter : IVoucherFileWriter
    {
        public void Write(Stream stream, IEnumerable<IVoucher> payments)
        {
            var payments2 = payments.ToReadOnlyCollection();

            if (payments2.Any(p => p.VoucherType != VoucherType.Payment))
                throw new NotSupportedException("Only payments are supported");

            // The property columns are the union of keys across all payments, excluding
            // SourceFileName and keys whose values are only blank. Each key appears once, sorted
            // with the default string comparer, and the same array drives both the headings and
            // the row cells.
            var propertyKeys = payments2.SelectMany(p => p.Properties.Where(q => !string.IsNullOrWhiteSpace(q.Value) && q.Key != "SourceFileName").Select(q => q.Key)).Distinct().OrderBy(key => key).ToArray();

            var hasKid = payments2.Any(p => !String.IsNullOrEmpty(p.Kid));
            var hasInvoiceNumber = payments2.Any(p => !String.IsNullOrEmpty(p.InvoiceNumber));
            var hasOrderNumber = payments2.Any(p => !String.IsNullOrEmpty(p.OrderNumber));
            // The cash invoice column is only shown alongside the invoice number column.
            var hasCashInvoice = hasInvoiceNumber && payments2.Any(p => p.CashInvoice != null);
            var hasPaymentType = payments2.Any(p => !p.PaymentMethod.IsNullOrEmpty());
            // When Debtor is null, the lifted negation yields null and == true makes it false, so
            // only a debtor with a non-empty Number sets the flag.
            var hasDebtorNumber = payments2.Any(p => !p.Debtor?.Number.IsNullOrEmpty() == true);

            var workbook = new Workbook(WorkbookFormat.Excel2007);
            var worksheet = workbook.Worksheets.Add(Translations.Payments);
            var c = 0;
            var r = worksheet.Rows[c].Cells;
            var j = 0;
            r.SetValue(j++, Translations.Date);
            r.SetValue(j++, Translations.Amount);
            r.SetValue(j++, Translations.Currency);
            r.SetValue(j++, Translations.AccountNumber);
            r.SetValue(j++, Translations.DebtorAccountNumber);
            // With debtor numbers present, two headings cover number and name; otherwise a single
            // Debtor heading covers the name, which each row always writes.
            if (hasDebtorNumber)
            {
                r.SetValue(j++, Translations.CustomerNumber);
                r.SetValue(j++, Translations.Name);
            }
            else
                r.SetValue(j++, Translations.Debtor);
            if (hasKid)
                r.SetValue(j++, Translations.KID);
            if (hasOrderNumber)
                r.SetValue(j++, Translations.Order);
            if (hasInvoiceNumber)
                r.SetValue(j++, Translations.InvoiceNumber);
            if (hasCashInvoice)
                r.SetValue(j++, Translations.CashInvoice);
            if (hasPaymentType)
                r.SetValue(j++, Translations.PaymentType);
            r.SetValue(j++, Translations.Reference);
            r.SetValue(j++, Translations.Text);
            r.SetValue(j++, Translations.Address + " 1");
            r.SetValue(j++, Translations.Address + " 2");
            r.SetValue(j++, Translations.PostalCode);
            r.SetValue(j++, Translations.PostalCity);
            foreach(var key in propertyKeys)
                r.SetValue(j++, key);

            foreach (var cell in r.Where(cell => cell != null))
            {
                cell.CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                cell.CellFormat.BottomBorderStyle = CellBorderLineStyle.Thin;
            }

            c = 1;
            foreach (var payment in payments2)
            {
                var row = worksheet.Rows[c];
                var cells = row.Cells;
                // The Camt054 property is consulted only when the Cremul lookup yields null.
                var ocrWasParsed = payment.Properties.TryGet("CremulPaymentInOcrFile") ?? payment.Properties.TryGet("Camt054PaymentInOcrFile");
                // Convert.ToBoolean on a string accepts only true or false in any letter case, and
                // any other value throws FormatException.
                if (ocrWasParsed != null && Convert.ToBoolean(ocrWasParsed, CultureInfo.InvariantCulture))
                {
                    row.CellFormat.Fill = CellFill.CreateSolidFill(System.Drawing.Color.LightGray);
                }

                var i = 0;
                // The date is written as text in the current culture's short date format, not as a
                // date cell.
                cells.SetValue(i++, payment.Date.ToShortDateString());
                cells[i].CellFormat.Alignment = HorizontalCellAlignment.Right;
                // The amount is negated and right-aligned in its cell.
                cells.SetValue(i++, -payment.Amount);
                cells.SetValue(i++, payment.Currency);
                cells.SetValue(i++, payment.CreditorBankAccountNumber);
                cells.SetValue(i++, payment.BankAccountNumber);
                if (hasDebtorNumber)
                    cells.SetValue(i++, payment.Debtor?.Number);
                cells.SetValue(i++, payment.Debtor?.Name);
                if (hasKid)
                    cells.SetValue(i++, payment.Kid);
                if (hasOrderNumber)
                    cells.SetValue(i++, payment.OrderNumber);
                if (hasInvoiceNumber)
                    cells.SetValue(i++, payment.InvoiceNumber);
                if (hasCashInvoice)
                    cells.SetValue(i++, payment.CashInvoice.YesNo());
                if (hasPaymentType)
                    cells.SetValue(i++, payment.PaymentMethod);
                cells.SetValue(i++, payment.DebtorReference);
                cells.SetValue(i++, payment.Text);
                cells.SetValue(i++, payment.Debtor?.Address?.Address1);
                cells.SetValue(i++, payment.Debtor?.Address?.Address2);
                cells.SetValue(i++, payment.Debtor?.Address?.ZipCode);
                cells.SetValue(i++, payment.Debtor?.Address?.City);
                foreach (var key in propertyKeys)
                {
                    // Only the exact strings "True" and "False" are turned into the translated yes
                    // and no. Any other value, including other casings, is written as it is.
                    var v = payment.Properties.TryGet(key);
                    if(v == "True")
                        cells.SetValue(i++, Translations.Yes);
                    else if(v == "False")
                        cells.SetValue(i++, Translations.No);
                    else
                        cells.SetValue(i++, v);
                }

                c++;
            }

            workbook.Save(stream);
        }
    }
}
