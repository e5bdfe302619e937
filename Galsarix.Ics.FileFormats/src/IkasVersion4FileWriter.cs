/*
 * Writes vouchers to a UTF-8 @CustTr export in the version 3 layout, plus a sixteenth column whose
 * header name and value follow ProjectCodeValue. Bad country, zip or language codes make it throw,
 * while non-fatal postal code problems are collected in Warnings. Each voucher is written inside a
 * try block, so a failure is rethrown naming the voucher, together with any warnings collected so
 * far.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class IkasVersion4FileWriter : CollectionWriter
    {
        /// <summary>
        /// Defaults to Norwegian codes and NOK, and to the voucher's ProjectCode for the extra
        /// column.
        /// </summary>
        public IkasVersion4FileWriter()
        {
            DefaultCountryCode = "NO";
            DefaultCurrencyCode = "NOK";
            DefaultLanguageCode = "NO";
            Warnings = new List<Exception>();
            ProjectCodeValue = Ikas4ProjectCodeValueOption.ProjectCode;
        }

        public string DefaultCountryCode { get; set; }

        public string DefaultCurrencyCode { get; set; }

        public string DefaultLanguageCode { get; set; }

        /// <summary>
        /// Selects both the name written as the last header column and the voucher field that
        /// GetProjectCodeValue reads for it.
        /// </summary>
        public Ikas4ProjectCodeValueOption ProjectCodeValue { get; set; }

        /// <summary>
        /// Created once in the constructor and never cleared by Write, so warnings from earlier
        /// calls on the same instance remain and are included when a later voucher fails.
        /// </summary>
        public List<Exception> Warnings { get; private set; }

        public override void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
            {
                // The enum name becomes the last header name, e.g. "KID, ProjectCode)". The two
                // NotInUse columns match the empty columns written below.
                writer.WriteLine("@CustTr (CustNo, Nm, Ad1, NotInUse, PNo, PArea, Ctry, NotInUse, InvoNo, DueDt, VoDt, ISO, CurAm, Lang, KID, " +
                                 ProjectCodeValue.ToString() + ")");

                foreach (IVoucher voucher in Sort(Filter(vouchers)))
                {
                    try
                    {
                        var debtor = voucher.Debtor;
                        WriteColumn(writer, debtor.Number?.Trim());
                        WriteColumn(writer, (debtor.Address.Name ?? debtor.Name).ToSingleLine());

                        var address = voucher.Debtor.Address;
                        string address12 = address.Address1 + Environment.NewLine + address.Address2;
                        WriteColumn(writer, address12.ToSingleLine(), false);
                        WriteColumn(writer, string.Empty, false);

                        // The country falls back to DefaultCountryCode and is upper-cased;
                        // anything other than exactly two characters aborts this voucher.
                        string country = address.CountryCode.GetValueOrDefault(DefaultCountryCode).ToUpper().ToSingleLine();
                        if (country.Length != 2)
                            throw new Exception("Invalid country code '" + country + "'");

                        string zip = address.ZipCode;

                        // Postal codes are checked only for invoices and reminders with Norwegian
                        // addresses. A code shorter than four characters is zero-padded, e.g.
                        // "150" to "0150", while a longer one is recorded as a warning and still
                        // written unchanged.
                        if (voucher.VoucherType == VoucherType.Invoice || voucher.VoucherType == VoucherType.Reminder)
                            if (!string.IsNullOrEmpty(zip))
                                if (country == "NO")
                                    if (zip.Length != 4)
                                    {
                                        if (zip.Length < 4)
                                            zip = zip.PadLeft(4, '0');
                                        else
                                            Warnings.Add(new Exception("'" + zip + "' is not a valid Norwegian postal code for " + voucher + ". Country code '" +
                                                                       address.CountryCode + "', city '" + address.City + "'"));
                                    }
                        // A zip code longer than ten characters aborts the voucher, whatever the
                        // country.
                        if (zip != null)
                            if (zip.Length > 10)
                                throw new Exception("Invalid zip code '" + zip + "'");

                        WriteColumn(writer, zip.ToSingleLine());
                        WriteColumn(writer, address.City.ToSingleLine().MaxLength(20));
                        WriteColumn(writer, country, false);
                        WriteColumn(writer, string.Empty, false);

                        WriteColumn(writer, voucher.NumberFormatted, false);
                        // The due date is written only when it falls on or after the voucher date;
                        // otherwise the column is left empty.
                        WriteColumn(writer, (voucher.DateDue != null && ((DateTime)voucher.DateDue).Date >= voucher.Date.Date) ?
                            ((DateTime)voucher.DateDue).ToString("yyyyMMdd")
                                : string.Empty, false);
                        WriteColumn(writer, voucher.Date.ToString("yyyyMMdd"), false);
                        WriteColumn(writer, voucher.Currency.GetValueOrDefault(DefaultCurrencyCode), false);
                        WriteColumn(writer, (voucher.Remainder ?? voucher.Amount).ToString("0.0000", CultureInfo.InvariantCulture), false);
                        var languageCode = voucher.LanguageCode ?? DefaultLanguageCode;
                        if (languageCode.Length == 3)
                        {
                            languageCode = LanguageCodes.GetTwoLetterLanguageCode(languageCode);
                        }
                        // Three-letter codes are converted first; a code still longer than two
                        // characters aborts the voucher rather than being dropped as in version 3.
                        if (languageCode.Length > 2)
                            throw new Exception("Invalid language code '" + languageCode + "'");

                        WriteColumn(writer, languageCode, false);
                        WriteColumn(writer, voucher.Kid.ToSingleLine(), false);

                        var projectcodeValue = GetProjectCodeValue(voucher);
                        // A missing value, or one longer than 25 characters, is written as an
                        // empty column, so every line keeps sixteen columns.
                        if (projectcodeValue != null && projectcodeValue.Length <= 25)
                        {
                            WriteColumn(writer, projectcodeValue, false);
                        }
                        else
                        {
                            WriteColumn(writer, null, false);
                        }
                        writer.WriteLine();
                    }
                    catch (Exception e)
                    {
                        // The voucher's failure comes first in the AggregateException, followed by
                        // all collected warnings, so the cause of the abort is the first inner
                        // exception.
                        if (Warnings.Any())
                            throw new AggregateException(new[] { new Exception("Failed to write " + voucher, e) }.Concat(Warnings));
                        throw new Exception("Failed to write " + voucher, e);
                    }
                }
            }
        }

        /// <summary>
        /// Quotes each field and replaces inner double quotes with single quotes. Line breaks
        /// become ", ", unless multiline mode turns them into carets after removing any carets
        /// already present.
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

        /// <summary>
        /// Maps the option to a voucher field, e.g. Text returns voucher.Text. Any other option
        /// value throws, and Write wraps that in its per-voucher failure.
        /// </summary>
        private string GetProjectCodeValue(IVoucher voucher)
        {
            if (ProjectCodeValue == Ikas4ProjectCodeValueOption.ProjectCode)
                return voucher.ProjectCode;
            else if (ProjectCodeValue == Ikas4ProjectCodeValueOption.DepartmentCode)
                return voucher.DepartmentCode;
            else if (ProjectCodeValue == Ikas4ProjectCodeValueOption.Text)
                return voucher.Text;
            else if (ProjectCodeValue == Ikas4ProjectCodeValueOption.SalesPerson)
                return voucher.SalesPerson;
            throw new Exception("Unsupported project code value option " + ProjectCodeValue.ToString());
        }
    }
}
