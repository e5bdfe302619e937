/*
 * Writes vouchers as a UTF-8 text export: an @CustTr header naming fifteen columns, then one line
 * per voucher. Vouchers pass through the base class's Filter and Sort first. Every field goes
 * through WriteColumn, which quotes it and flattens line breaks. The three Default properties fill
 * in country, currency and language when a voucher leaves them out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Writes en export file for the IkasVersion3FileWriter system.
    /// </summary>
    [Obsolete("Use IkasVersion4FileWriter")]
    public class IkasVersion3FileWriter : CollectionWriter, IVoucherFileWriter
    {
        /// <summary>
        /// Starts with Norwegian country and language codes and NOK currency; callers can change
        /// them before calling Write.
        /// </summary>
        public IkasVersion3FileWriter()
        {
            DefaultCountryCode = "NO";
            DefaultCurrencyCode = "NOK";
            DefaultLanguageCode = "NO";
        }

        public string DefaultCountryCode { get; set; }

        public string DefaultCurrencyCode { get; set; }

        public string DefaultLanguageCode { get; set; }

        public override void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
            {
                // The header lists fifteen names and the loop writes exactly fifteen columns per
                // voucher in the same order, so the two must change together.
                writer.WriteLine("@CustTr (CustNo, Nm, Ad1, Ad2, PNo, PArea, Ctry, VoNo, InvoNo, DueDt, VoDt, ISO, CurAm, Lang, KID)");

                foreach (IVoucher voucher in Sort(Filter(vouchers)))
                {
                    var debtor = voucher.Debtor;
                    WriteColumn(writer, debtor.Number.TrimSafe());
                    WriteColumn(writer, (debtor.Address.Name ?? debtor.Name).ToSingleLine());

                    var address = voucher.Debtor.Address;
                    // Both address lines are joined into the Ad1 column, and the Ad2 column is
                    // written empty next.
                    string address12 = address.Address1 + Environment.NewLine + address.Address2;
                    WriteColumn(writer, address12.ToSingleLine(), false);
                    WriteColumn(writer, string.Empty, false);

                    string country = address.CountryCode.ToSingleLine() ?? DefaultCountryCode;
                    // A code longer than two characters is dropped and written as an empty column.
                    if (country.Length > 2)
                        country = null;

                    string zip = address.ZipCode;
                    // For Norwegian addresses a short postal code is left-padded with zeros, e.g.
                    // "150" becomes "0150".
                    if (!string.IsNullOrEmpty(zip))
                        if ((country ?? "").ToUpper() == "NO")
                            zip = zip.PadLeft(4, '0');
                    WriteColumn(writer, zip.ToSingleLine());
                    WriteColumn(writer, address.City.ToSingleLine());
                    WriteColumn(writer, country, false);
                    WriteColumn(writer, string.Empty, false);

                    WriteColumn(writer, voucher.NumberFormatted, false);
                    // The due date is written only when it falls on or after the voucher date;
                    // otherwise the column is empty.
                    WriteColumn(writer, (voucher.DateDue != null && ((DateTime)voucher.DateDue).Date >= voucher.Date.Date) ?
                                            ((DateTime)voucher.DateDue).ToString("yyyyMMdd")
                                            : string.Empty, false);
                    WriteColumn(writer, voucher.Date.ToString("yyyyMMdd"), false);
                    WriteColumn(writer, voucher.Currency.GetValueOrDefault(DefaultCurrencyCode), false);
                    // Invariant culture keeps the decimal point, e.g. 1234.5 becomes "1234.5000".
                    WriteColumn(writer, (voucher.Remainder ?? voucher.Amount).ToString("0.0000", CultureInfo.InvariantCulture), false);
                    var languageCode = voucher.LanguageCode ?? DefaultLanguageCode;
                    // Three-letter codes are converted to two letters first; anything still longer
                    // than two is dropped and written empty.
                    if (languageCode.Length == 3)
                    {
                        languageCode = LanguageCodes.GetTwoLetterLanguageCode(languageCode);
                    }
                    if (languageCode.Length > 2)
                        languageCode = null;
                    WriteColumn(writer, languageCode, false);
                    WriteColumn(writer, voucher.Kid.ToSingleLine(), false);

                    writer.WriteLine();
                }
            }
        }

        /// <summary>
        /// Wraps the text in double quotes followed by a space, and turns inner double quotes into
        /// single quotes so they cannot end the field. In single-line mode, which every call here
        /// uses, line breaks become ", ", so "a\r\nb" is written as "a, b". In multiline mode
        /// existing carets are removed first, so each caret marks a line break.
        /// </summary>
        private static void WriteColumn(TextWriter writer, string text, bool allowMultiline = false)
        {
            var content = text ?? string.Empty;
            if (allowMultiline)
                content = content.Replace("^", string.Empty);
            content = content
                .Replace("\"", "'")
                .Replace("\r\n", "\n")
                .Replace("\r", allowMultiline ? "^" : ", ")
                .Replace("\n", allowMultiline ? "^" : ", ");
            writer.Write("\"{0}\" ", content);
        }
    }
}
