/*
 * Reads outgoing invoices and credit notes from the first worksheet of an Ajour Office Excel
 * export. Row 0 is a header. Reading stops before the first later row whose column 0 is empty.
 * Only rows whose column 9 type is one of the two outgoing kinds and whose number is not empty
 * produce a voucher. The amount comes from the debit column, or from the negated credit column
 * when debit is blank. Dates use the English "d-MMM-yy" format, and an unreadable due date becomes
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class AjourOfficeExcelFileReader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var fil = Workbook.Load(stream);
            int row = 0;

            var ct = fil.Worksheets[0];
            // The do-while runs the body for row 0 without checking its column 0; the row > 0 test
            // then skips it as a header.
            do
            {
                var rad = ct.Rows[row].Cells;

                if (row > 0)
                {
                    string type = rad.GetValue(9);

                    // Holds column index 2, which is used below as the invoice date column.
                    const int utgåendeFaktura = 2;

                    if (type == "Utgående faktura" || type == "Utgående kreditnota")
                    {
                        // Leading zeros are stripped, so "000123" becomes "123", and a number made
                        // only of zeros becomes empty and the row is skipped.
                        string nummer = rad.GetValue(1).Trim().TrimStart('0');

                        if (!string.IsNullOrEmpty(nummer))
                        {
                            string debet = rad.GetValue(5).TrimStart('0');
                            string kredit = rad.GetValue(6).TrimStart('0');

                            // Credit amounts are negated. For example, an empty debit and a credit
                            // of "150,00" gives -150.00, with nb-NO parsing the comma.
                            decimal beløp = string.IsNullOrWhiteSpace(debet) ? -kredit.ToDecimal(_norwegian) : debet.ToDecimal(_norwegian);

                            yield return new Voucher
                            {
                                NumberFormatted = nummer,
                                Date = ParseDate(rad.GetValue(utgåendeFaktura)),
                                Amount = beløp,
                                DateDue = ParseDateNullable(rad.GetValue(7)),
                                Text = rad.GetValue(11).GetValueOrDefault(type),
                                Debtor = new Debtor
                                {
                                    Number = rad.GetValue(13).TrimStart('0'),
                                    Name = rad.GetValue(14),
                                    Address = new Address
                                    {
                                        Address1 = rad.GetValue(15),
                                        Address2 = rad.GetValue(16).Append(rad.GetValue(17), null, true)
                                    },
                                    Phone = rad.GetValue(18),
                                    CellPhone = rad.GetValue(19)
                                }
                            };
                        }
                    }
                }
            } while (!string.IsNullOrEmpty(ct.Rows[++row].Cells.GetValue(0)));
        }

        /// <summary>
        /// A failure is rethrown with the raw text in the message, so a bad invoice date stops the
        /// whole read.
        /// </summary>
        private DateTime ParseDate(string date)
        {
            try
            {
                //19-Feb-08 -GB
                return DateTime.ParseExact(date, "d-MMM-yy", _english);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to parse date '" + date + "'", e);
            }
        }

        /// <summary>
        /// Any parse failure gives null, so a missing or malformed due date does not reject the
        /// row.
        /// </summary>
        private DateTime? ParseDateNullable(string date)
        {
            try
            {
                return ParseDate(date);
            }
            catch (Exception)
            {
                return null;
            }
        }

        readonly System.Globalization.CultureInfo _english = System.Globalization.CultureInfo.GetCultureInfo("en-GB");
        readonly System.Globalization.CultureInfo _norwegian = System.Globalization.CultureInfo.GetCultureInfo("nb-NO");
    }
}
