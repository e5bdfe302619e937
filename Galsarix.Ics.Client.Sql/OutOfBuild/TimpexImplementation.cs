/*
 * Reads invoices and invoice lines from schema-qualified tables, using ObjectOwner as the schema.
 * The invoice query computes the net amount and total from two amount columns and a VAT column.
 * GetInvoice then builds the totals from those two raw columns and maps the "GB" language code to
 * "EN". The lines query matches lines to invoices through their formatted invoice numbers, quoted
 * as strings.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class TimpexImplementation : SqlImplementationBase<TimpexSettings>
    {
        public TimpexImplementation(TimpexSettings settings)
            : base(settings)
        {
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            Invoice invoice = base.GetInvoice(reader, debtor, range);
            SetTotals(invoice, reader);

            invoice.LanguageCode = CorrectLanguageCode(invoice.LanguageCode);

            return invoice;
        }

        private void SetTotals(Invoice invoice, IDataRecord reader)
        {
            // Both raw amount columns are selected by name in the invoice query, which is why they
            // can be read here after the base mapping.
            var amountTaxFree = ReadDecimal(reader, "U_F_PBEL");
            var amountTaxBound = ReadDecimal(reader, "U_F_FBEL");

            // The first total pairs U_F_PBEL with the invoice's VAT, and the second pairs U_F_FBEL
            // with zero VAT. Entries for which HasAmounts is false are removed, so Totals can be
            // empty.
            var totals = new[]
                {
                    new TotalLine {NetAmount = amountTaxFree, VatAmount = invoice.VatAmount},
                    // Totallinjen täcker inte vissa dokumenttyper, exempelvis faktura på avgiftsfri vara.
                    // I de fallen skickas en avgiftsfri totallinje med 0 vat
                    new TotalLine {NetAmount = amountTaxBound, VatAmount = 0},
                };

            invoice.Totals = totals.Where(l => l.HasAmounts()).ToArray();
        }

        public static string CorrectLanguageCode(string languageCode)
        {
            // The comparison is exact and case-sensitive, so "gb" and null pass through unchanged.
            if (languageCode == "GB")
                return "EN";

            return languageCode;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction,
                                                                  bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            // The LEFT JOINs keep invoices that have no matching customer or postal-place row,
            // leaving those columns null. City is looked up by the customer's country code
            // together with the postal code.
            var sql = string.Format(@"SELECT 
f.U_FAKNR InvoiceNumber,
f.U_FAKKNR CustomerNumber,
k.U_NAVN Name,
k.U_ADRESSE1 Address1,
k.U_ADRESSE2 Address2,
k.U_UTLPOST ZipCode,
p.U_POSTSTED City,
k.U_NASJKODE CountryCode,
k.U_SPRAK LanguageCode,
f.U_FAKDATO InvoiceDate,
f.U_BETDATO DueDate,
f.U_F_PBEL + f.U_F_FBEL NetAmount,
f.U_F_MVA VatAmount,
f.U_F_PBEL + f.U_F_FBEL + f.U_F_MVA Amount,
f.U_VALKODE CurrencyCode,
f.U_F_PBEL,
f.U_F_FBEL,
f.U_F_MVA,
f.U_KID Kid
FROM [{0}].[U_FAKTHODE] f
LEFT JOIN [{0}].[U_KUNDE] k on f.U_FAKKNR = k.U_RESKNR
LEFT join [{0}].[U_STEDREG] p on p.U_LKOD = k.U_NASJKODE and p.U_PNR = k.U_UTLPOST
WHERE 1 = 1", Settings.ObjectOwner);

            if (range.From.HasValue)
                sql += string.Format(" and f.U_FAKNR >= {0}", range.From.Value);
            if (range.To.HasValue)
                sql += string.Format(" and f.U_FAKNR <= {0}", range.To.Value);

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += " and (" + Settings.SqlFilter + ") ";

            // The start date is formatted with StringDateFormat as eight digits (year, month, day)
            // and is not quoted, so the column is compared against that number-like literal.
            if (Settings.StartDate.HasValue)
                sql += string.Format(" AND f.U_FAKDATO >= {0}", Settings.StartDate.Value.ToString(StringDateFormat, CultureInfo.InvariantCulture));

            sql += " order by f.U_FAKNR";


            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            return command;
        }

        protected override string StringDateFormat
        {
            // This format is used for the start-date filter in the invoice query, and it overrides
            // the base class's format.
            get { return "yyyyMMdd"; }
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction,
            Invoice[] invoices)
        {
            if (invoices == null)
                throw new ArgumentNullException("invoices");

            var sql =
                string.Format(@"SELECT 
                            l.U_FAKNR InvoiceNumber, 
                            l.U_LINJENR LineNumber, 
                            l.U_MVA VatAmount, 
                            l.U_TOTAL Amount
                            FROM [{0}].[U_FAKLINJE] l
                            WHERE 1 = 1", Settings.ObjectOwner);

            // Each formatted number is quoted, with inner single quotes doubled and null taken as
            // empty, so "12" and "O'1" give IN ('12','O''1'). Rows with an empty or null U_FAKNR
            // are excluded.
            sql += string.Format(" AND l.U_FAKNR <> '' AND l.U_FAKNR IS NOT NULL AND l.U_FAKNR IN ('{0}')", string.Join("','", invoices.Select(i => (i.NumberFormatted ?? string.Empty).Replace("'", "''")).ToArray()));

            sql += " ORDER BY l.U_FAKNR";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            return command;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            throw new NotImplementedException();
        }
    }
}
