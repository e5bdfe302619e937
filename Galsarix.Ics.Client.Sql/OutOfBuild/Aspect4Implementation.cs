/*
 * Reads Aspect 4 invoices and invoice lines from DB2 or ODBC through SQL it builds from the
 * settings, and then adjusts each row. GetInvoice calls the base reader first and then reworks the
 * debtor address, organisation number, country, KID and rounding. OnInvoiceRead sets the due date
 * from the payment term setup and the language, and records raw setup values as invoice
 * properties. GetInvoiceLine joins the extra text columns and derives the net unit price. The
 * SELECT aliases must match the column names these readers look up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using IBM.Data.DB2;
using Invoice = Galsarix.Ics.ServiceContracts.Invoice;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;

namespace Galsarix.Ics.Client.Sql
{
    public class Aspect4Implementation : SqlImplementationBase<Aspect4Settings>
    {
        /// <summary>
        /// Parses the three joined address columns into a structured address.
        /// </summary>
        private readonly AddressExtractor _addressExtractor;
        /// <summary>
        /// Maps a language name read from the database to a two-letter code.
        /// </summary>
        private readonly LanguageCodes _languageCodes;

        public Aspect4Implementation(Aspect4Settings settings, AddressExtractor addressExtractor, LanguageCodes languageCodes)
            : base(settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            if (addressExtractor == null)
            {
                throw new ArgumentNullException("addressExtractor");
            }
            if (languageCodes == null)
            {
                throw new ArgumentNullException("languageCodes");
            }
            _addressExtractor = addressExtractor;
            _languageCodes = languageCodes;
        }

        /// <summary>
        /// A connection string beginning with "DSN=" in any case goes through ODBC, and any other
        /// goes to the DB2 provider.
        /// </summary>
        protected override IDbConnection CreateConnection()
        {
            if (string.IsNullOrEmpty(Settings.ConnectionString))
            {
                throw new Exception("ConnectionString must be specified");
            }
            if (Settings.ConnectionString.StartsWith("DSN=", StringComparison.CurrentCultureIgnoreCase))
            {
                return new OdbcConnection(Settings.ConnectionString);
            }
            return new DB2Connection(Settings.ConnectionString);
        }


        /// <summary>
        /// Printed documents are attached only for a full export with PrintedDocumentPathFormat
        /// set, and open-only exports return the base result unchanged.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            var invoices = base.FetchInvoices(range, exportOpenOnly);
            if (exportOpenOnly || string.IsNullOrEmpty(Settings.PrintedDocumentPathFormat))
            {
                return invoices;
            }
            return FileInvoiceReader.GetPrintedDocuments(invoices, Settings.PrintedDocumentPathFormat);
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);
            // The three address columns are joined with newlines so the extractor gets a
            // multi-line address.
            var strAddress = ReadString(reader, "Address1") + Environment.NewLine + ReadString(reader, "Address2") + Environment.NewLine + ReadString(reader, "ZipAndCity");
            invoice.Debtor.Address = _addressExtractor.Extract(strAddress).AsWcfAddress();
            // An organisation number of "0" is treated as absent.
            if (invoice.Debtor.OrganisationNumber == "0")
            {
                invoice.Debtor.OrganisationNumber = null;
            }
            var countryCode = invoice.Debtor.Address.Country;
            // A country value longer than ten characters keeps only what follows its first ten,
            // e.g. twelve characters leave the last two.
            if (countryCode != null && countryCode.Length > 10)
            {
                invoice.Debtor.Address.Country = countryCode.Substring(10);
            }
            // Only vouchers of type Invoice get a KID, and other voucher types leave it unset.
            if (invoice.VoucherType == VoucherType.Invoice)
            {
                invoice.Kid = GenerateKid(reader, invoice.Debtor.Number, invoice.NumberFormatted, invoice.Date);
            }
            // A non-zero rounded total replaces Amount, and the difference is stored first. For
            // example, an amount of 99.60 rounded to 100 gives Rounding 0.40 and Amount 100.
            // Swapping the two assignments would make Rounding zero.
            var roundedAmount = ReadDecimal(reader, "RoundedAmount");
            if (roundedAmount.HasValue && roundedAmount.Value != decimal.Zero)
            {
                invoice.Rounding = roundedAmount - invoice.Amount;
                invoice.Amount = roundedAmount.Value;
            }
            return invoice;
        }

        /// <summary>
        /// Chooses a KID template by comparing the KidSetup column with three fixed setup codes. A
        /// null or empty setup yields no KID, and any other setup throws.
        /// </summary>
        private string GenerateKid(IDataRecord reader, string debtorNumber, string invoiceNumber, DateTime invoiceDate)
        {
            var kidSetup = ReadString(reader, "KidSetup");
            if (kidSetup == "10KFDBLVC100FFFBBBBBBBC")
            {
                if (!Settings.CompanyNumber.HasValue)
                {
                    throw new Exception("CompanyNumber must be specified");
                }
                // The company number is left-padded with zeros and cut to three characters, e.g. 7
                // becomes "007", and it prefixes the template.
                return Kid.GenerateStandardKid(Settings.CompanyNumber.ToString().PadLeft(3, '0').MaxLength(3) + "{I:7}{M10}", debtorNumber, invoiceNumber, invoiceDate);
            }
            if (kidSetup == "10KFDBLVC100DDDDDDBBBBBBBC")
            {
                return Kid.GenerateStandardKid("{C:6}{I:7}{M10}", debtorNumber, invoiceNumber, invoiceDate);
            }
            if (kidSetup == "10KFDBLVC100KKKFFFDDDDDDDDDBBB")
            {
                if (!Settings.CompanyNumber.HasValue || !Settings.CompanyGroupNumber.HasValue)
                {
                    throw new Exception("CompanyNumber and CompanyGroupNumber must be specified");
                }
                // The group number is padded and cut to five characters, and it precedes the
                // three-character company number.
                var companyGroup = Settings.CompanyGroupNumber.ToString().PadLeft(5, '0').MaxLength(5);
                var company = Settings.CompanyNumber.ToString().PadLeft(3, '0').MaxLength(3);
                return Kid.GenerateStandardKid(companyGroup + company + "{C:9}{I:7}{M10}", debtorNumber, invoiceNumber, invoiceDate);
            }
            if (!string.IsNullOrEmpty(kidSetup))
            {
                throw new NotSupportedException("Unsupported KID configuration " + kidSetup);
            }
            return null;
        }

        /// <summary>
        /// Payment terms come first and throw on a bad setup, so the language and properties are
        /// only added for rows with valid terms.
        /// </summary>
        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, IList<InvoiceProperty> properties, Range range)
        {
            ConfigurePaymentTerms(reader, invoice, properties);
            var language = ReadString(reader, "LanguageName");
            // If the full language name has no code, the first word is tried, e.g. "Norsk bokmål"
            // falls back to "Norsk". A null name becomes an empty string.
            invoice.LanguageCode = _languageCodes.TryGetTwoLetterLanguageCodeByName(language) ?? _languageCodes.TryGetTwoLetterLanguageCodeByName((language ?? "").Split(" ").First());
            properties.Add("LanguageName", language);
            properties.Add("DEBREGT1.KSRT3", ReadString(reader, "KSRT3"));
            properties.Add("DEBREGT1.KSPRG", ReadString(reader, "KSPRG"));
        }

        /// <summary>
        /// Computes DateDue from fixed character positions in the payment term setup and records
        /// the raw setups and the derived values as properties.
        /// </summary>
        private void ConfigurePaymentTerms(IDataReader reader, Invoice invoice, IList<InvoiceProperty> properties)
        {
            // The base date is the invoice value date, then the order value date, then the invoice
            // date.
            var valueDate = ReadDate(reader, "InvoiceValueDate") ?? ReadDate(reader, "OrderValueDate") ?? invoice.Date;
            var paymentTerm = ReadString(reader, "PaymentTermSetup");
            // Setups shorter than 30 characters are rejected before any positional parsing.
            if (paymentTerm == null || paymentTerm.Length < 30)
            {
                throw new Exception("Invalid payment term setup '" + paymentTerm + "' for " + invoice);
            }
            properties.Add("Aspect4PaymentTermSetup", paymentTerm);
            var paymentTerm2 = ReadString(reader, "PaymentTermSetup2");
            properties.Add("Aspect4PaymentTermSetup2", paymentTerm2);
            // Grace days are the two characters at index 5 of the second setup, read only when it
            // is longer than six characters.
            if (paymentTerm2 != null && paymentTerm2.Length > 6)
            {
                var gracePeriodDays = paymentTerm2.Substring(5, 2).ToInt32();
                properties.Add("PaymentTermGraceDays", gracePeriodDays.ToString(CultureInfo.InvariantCulture));
            }
            // The day count is at index 8 (two characters) and the term type at index 4 (one
            // character).
            var paymentTermSince = paymentTerm.Substring(8, 2).ToInt32();
            var paymentTermType = paymentTerm.Substring(4, 1).ToInt32();
            if (paymentTermType == 0)
            {
                // Type 0 adds the days to the value date, e.g. the 10th plus 30 days.
                invoice.DateDue = valueDate.AddDays(paymentTermSince);
                properties.Add("PaymentTermType", Library.PaymentTermType.Net30.ToString());
            }
            else if (paymentTermType == 1)
            {
                // Type 1 counts from the last day of the value date's month, so 15 days lands on
                // the 15th of the following month at most.
                var firstDayOfMonth = new DateTime(valueDate.Year, valueDate.Month, 1);
                var lastDayOfMonth = firstDayOfMonth.AddMonths(1).AddDays(-1);
                invoice.DateDue = lastDayOfMonth.AddDays(paymentTermSince);
                properties.Add("PaymentTermType", Library.PaymentTermType.EndOfCurrentMonth.ToString());
            }
            else
            {
                throw new Exception("Unknown payment term type " + paymentTermType + ", setup '" + paymentTerm + "' for " + invoice);
            }
        }

        /// <summary>
        /// Format of StartDate when it is compared with the numeric invoice date column.
        /// </summary>
        protected override string StringDateFormat { get { return "yyyyMMdd"; } }

        /// <summary>
        /// Builds the invoice SELECT, rejecting settings this implementation does not handle. The
        /// {0} placeholders are filled with ObjectOwner by a single string.Format at the end, so
        /// braces in SqlFilter would be read as format items.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (exportOpenOnly)
            {
                throw new NotSupportedException("exportOpenOnly is not yet supported");
            }
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                throw new NotSupportedException("NoDebtorMonitoringCriteria is not yet supported");
            }
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                throw new NotSupportedException("NoInvoiceMonitoringCriteria is not yet supported");
            }
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                throw new NotSupportedException("CashInvoiceCriteria is not yet supported");
            }
            // The payment term join pads IHBET either to two digits after ten spaces or to three
            // digits after nine, then appends "000", e.g. 5 gives ten spaces + "05000". Both forms
            // are fifteen characters long.
            var sql = "SELECT " + @"
CASE WHEN o.ORKNT = '1' THEN 1 ELSE 0 END CashInvoice, 
i.IHFAKN InvoiceNumber, 
i.IHFKDT InvoiceDate, 
i.IHKUND CustomerNumber, 
i.IHRKTX Reference,
i.IHFBEL-i.IHMBEL NetAmount, 
i.IHMBEL VatAmount, 
i.IHFBEL Amount, 
i.IHFOBE RoundedAmount, 
i.IHVATX CurrencyCode, 
i.IHNVN2 Name, 
c.KNVN6 Email, i.IHNVD3 Address1,
i.IHNVD4 Address2,
i.IHNVD5 ZipAndCity,
i.IHTLF Phone,
country.GDATA1 Country,
c.KSRT3,
c.KSPRG,
lng.GDATAL LanguageName, 
kidsetup.GDATA1 KidSetup,
pt.GDATA1 PaymentTermSetup,
pt.GDATA2 PaymentTermSetup2,
o.ORVADT OrderValueDate,
i.IHVADT InvoiceValueDate,
c.KDCIR OrganisationNumber
" + @"FROM {0}.FAKHVDT1 i
LEFT OUTER JOIN {0}.ORDHVDT1 o ON o.ORFKNR = i.IHFAKN AND i.IHFIRM = o.ORFIRM AND i.IHKCRN = o.ORKCRN AND i.IHKUND = o.ORKNR
LEFT OUTER JOIN {0}.DEBREGT1 c ON c.KDBKR = i.IHKUND AND c.KONCRN = i.IHKCRN AND c.FIRMA = i.IHFIRM
LEFT OUTER JOIN {0}.GENREGT3 country ON country.GIDENT = '2140' AND country.KONCRN = i.IHKCRN AND country.FIRMA = i.IHFIRM AND  country.GREST = c.KSRT3
LEFT OUTER JOIN {0}.GENREGT2 lng ON lng.GIDENT = '2400' AND lng.KONCRN = i.IHKCRN AND lng.FIRMA = i.IHFIRM AND lng.GREST = c.KSPRG 
LEFT OUTER JOIN {0}.GENREGT3 kidsetup ON kidsetup.GIDENT = '2027' AND kidsetup.KONCRN = i.IHKCRN AND kidsetup.FIRMA = i.IHFIRM
LEFT OUTER JOIN {0}.GENREGT3 pt ON pt.GIDENT = '2301' AND pt.KONCRN = i.IHKCRN AND pt.FIRMA = i.IHFIRM AND pt.GART = '3' 
AND (pt.GREST=CONCAT(CONCAT('          ',RIGHT(CONCAT('00',CAST(i.IHBET AS VARCHAR(2))),2)),'000')
    OR pt.GREST=CONCAT(CONCAT('         ',RIGHT(CONCAT('000',CAST(i.IHBET AS VARCHAR(3))),3)),'000'))" + @"WHERE i.IHKCRN = " + Settings.CompanyGroupNumber.GetValueOrDefault(1);
            // Range bounds and the company number are appended as plain numbers.
            // CompanyGroupNumber defaults to 1.
            if (range.From.HasValue)
            {
                sql += " AND i.IHFAKN >= " + range.From.Value;
            }
            if (range.To.HasValue)
            {
                sql += " AND i.IHFAKN <= " + range.To.Value;
            }
            if (Settings.StartDate.HasValue)
            {
                sql += " AND i.IHFKDT >= " + Settings.StartDate.Value.ToString(StringDateFormat, CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " AND (" + Settings.SqlFilter + ")";
            }
            if (Settings.CompanyNumber.HasValue)
            {
                sql += " AND i.IHFIRM = " + Settings.CompanyNumber.Value;
            }
            if (Settings.MaximumRows.HasValue)
            {
                // FETCH FIRST closes the statement, so it must stay the last clause appended.
                sql += string.Format(" FETCH FIRST {0} ROWS ONLY", Settings.MaximumRows.Value);
            }
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = string.Format(sql, Settings.ObjectOwner);
            return command;
        }

        /// <summary>
        /// Returns null when GetInvoiceLines is false (default true). Otherwise it selects the
        /// lines of the given invoice numbers, ordered by invoice and then ILLIN1, for the reader
        /// to group.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            if (!Settings.GetInvoiceLines.GetValueOrDefault(true))
            {
                return null;
            }
            var sql = string.Format(@"SELECT
                        l.ILFAKN InvoiceNumber, 
                        l.ILVTX1 Text, 
                        l.ILVTX2 Text2, 
                        l.ILVTX3 Text3, 
                        l.ILVANR ProductNumber,
                        l.ILFEN2 UnitCode,
                        l.ILFPRI GrossUnitPrice, 
                        l.ILMOPC VatPercentage, 
                        l.ILFBRT NetAmount, 
                        l.ILMBEL VatAmount, 
                        l.ILFBRT+l.ILMBEL Amount,
                        l.ILFAN2 Quantity 
                        FROM {0}.FAKLINT1 l", Settings.ObjectOwner) + string.Format(@" WHERE l.ILKCRN = " + Settings.CompanyGroupNumber.GetValueOrDefault(1) + " AND l.ILFAKN IN({0})", string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray()));
            if (Settings.CompanyNumber.HasValue)
            {
                sql += " AND l.ILFIRM = " + Settings.CompanyNumber.Value;
            }
            sql += " ORDER BY l.ILFAKN, l.ILLIN1";
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            return command;
        }

        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var invoiceLine = base.GetInvoiceLine(reader);
            // Text2 and Text3 are added to the base text.
            invoiceLine.Text = invoiceLine.Text.Append(ReadString(reader, "Text2")).Append(ReadString(reader, "Text3"));
            var grossUnitPrice = ReadDecimal(reader, "GrossUnitPrice");
            var vatPercentage = ReadDecimal(reader, "VatPercentage");
            // The net unit price is derived only when both the gross price and the VAT percentage
            // are present. With zero VAT the gross price is used as the net price. Otherwise it is
            // computed from the amounts, quantity and discount.
            if (grossUnitPrice.HasValue && vatPercentage.HasValue)
            {
                if (vatPercentage.Value == decimal.Zero)
                {
                    invoiceLine.NetUnitPrice = grossUnitPrice;
                }
                else
                {
                    invoiceLine.NetUnitPrice = invoiceLine.NetUnitPrice.GetNetUnitPrice(InvoiceLineType.Quantifiable, invoiceLine.Amount, invoiceLine.NetAmount, invoiceLine.Quantity, invoiceLine.DiscountPercentage);
                }
            }
            return invoiceLine;
        }
    }
}
